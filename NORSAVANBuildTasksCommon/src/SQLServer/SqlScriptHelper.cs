/*
 * Prepares a SQL script for execution. The constructor reads the script stream, swaps each
 * parameter key for its value by plain text replacement, and writes the result to a randomly named
 * file in the working directory. Execute logs the script and runs that file through the Sdc
 * Execute task, reusing the calling task's build engine and host object. Disposing or finalizing
 * the helper deletes the temporary file, so it should be disposed after Execute.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Build.Framework;
using Microsoft.Sdc.Tasks.Sql;

namespace NORSAVAN.BuildTasks.Common.SQLServer
{
	internal sealed class SqlScriptHelper : IDisposable 
	{
		private readonly string _connectionString;
		private readonly FileInfo _temporaryScriptFile;
		private readonly TaskBase _task;
		private readonly StringBuilder _sqlScript;

		public SqlScriptHelper(DirectoryInfo workingDirectory, Stream originalScript, IEnumerable<KeyValuePair<string, string>> parameters, string connectionString, TaskBase task)
		{
			_sqlScript = GetScriptContent(originalScript);
			ProcessScript(parameters, _sqlScript);
			_temporaryScriptFile = WriteScriptToDisk(workingDirectory, _sqlScript);
			_connectionString = connectionString;
			_task = task;
		}

		public bool Execute()
		{
			_task.Log.LogMessage(MessageImportance.Low, "The following scrip will be processed:");
			_task.Log.LogMessage(MessageImportance.Low, _sqlScript.ToString());
			_task.Log.LogMessage(_temporaryScriptFile.FullName);

			var task = new Execute
			{
				ConnectionString = _connectionString,
				Path = _temporaryScriptFile.FullName,
				HostObject = _task.HostObject,
				BuildEngine = _task.BuildEngine,
			};
			return task.Execute();
		}

		~SqlScriptHelper()
    	{
			Dispose(false);
    	}

		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Removes the temporary script file.
		/// </summary>
		private void Dispose(bool disposing)
		{
			// Explicit disposal and the finalizer both delete the file. Suppressing finalization
			// after an explicit call keeps the finalizer from deleting it again.
			if (disposing)
				GC.SuppressFinalize(this);
			if (_temporaryScriptFile == null)
				return;

			_temporaryScriptFile.Refresh();
			_temporaryScriptFile.Delete();
		}

		private static StringBuilder GetScriptContent(Stream stream)
		{
			// Disposing the reader also closes the caller's stream.
			using (var reader = new StreamReader(stream))
			{
				var content = new StringBuilder(reader.ReadToEnd());
				reader.Close();
				return content;
			}
		}

		private static void ProcessScript(IEnumerable<KeyValuePair<string, string>> parameters, StringBuilder script)
		{
			// Every occurrence is replaced; for example, key "$(Db)" with value "Sales" turns "USE
			// $(Db)" into "USE Sales". Keys apply in order, so later keys also act on text
			// inserted by earlier ones.
			foreach (var parameter in parameters)
				script.Replace(parameter.Key, parameter.Value);
		}

		private static FileInfo WriteScriptToDisk(DirectoryInfo workingDirectory, StringBuilder script)
		{
			var fileInfo = new FileInfo(Path.Combine(workingDirectory.FullName, Path.GetRandomFileName()));
			using (var stream = fileInfo.Create())
			{
				using (var writer = new StreamWriter(stream))
				{
					writer.Write(script.ToString());
					writer.Close();
				}
				stream.Close();
			}
			fileInfo.Refresh();
			return fileInfo;
		}
	}
}
