/*
 * Base for tasks that resolve a simple assembly name to the matching .dll in the
 * semicolon-separated AssemblyDirectories and expose the parts of its full name. TryGetAssembly
 * rejects names with invalid file-name characters, then searches the directories in listed order
 * and takes the first match. The directory list is parsed on first use and cached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Build.Framework;

namespace NORSAVAN.BuildTasks.Common.IO
{
	public abstract class UpdateQualifiedNameBase : TaskBase
	{

		[Required]
    	public string AssemblyDirectories { get; set; }

		protected bool TryGetAssembly(string name, out VisualizedAssemblyName assemblyName)
		{
			if (!IsValidFileName(name))
			{
				assemblyName = null;
				return false;
			}
			var fileName = name + ".dll";
			// For name "Foo", the first directory holding Foo.dll wins. GetAssemblyName reads that
			// file's identity without loading the assembly.
			assemblyName = GetDirectories().Where(directory => directory.GetFiles(fileName).FirstOrDefault() != null).Select(directory => new VisualizedAssemblyName(AssemblyName.GetAssemblyName(Path.Combine(directory.FullName, fileName)))).FirstOrDefault();
			return assemblyName != null;
		}

		private static bool IsValidFileName(IEnumerable<char> fileName)
		{
			return Path.GetInvalidFileNameChars().All(c => !fileName.Contains(c));
		}

		private readonly List<DirectoryInfo> _directories = new List<DirectoryInfo>();
		private IEnumerable<DirectoryInfo> GetDirectories()
		{
			// Because the list is filled only while empty, changing AssemblyDirectories after the
			// first lookup has no effect.
			if (_directories.Count == 0)
				_directories.AddRange(AssemblyDirectories.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(path => new DirectoryInfo(path)));
			return _directories;
		}

		protected class VisualizedAssemblyName
		{
			public VisualizedAssemblyName(AssemblyName name)
			{
				FullName = name.FullName;
				Name = name.Name;
				var split = FullName.Split(',');
				Version = split[1].Split('=')[1];
				Culture = split[2].Split('=')[1];
				PublicKey = split[3].Split('=')[1];
			}

			public string Name { get; private set; }
			public string FullName { get; private set; }
			public string PublicKey { get; private set; }
			public string Culture { get; private set; }
			public string Version { get; private set; }
		}
	}
}
