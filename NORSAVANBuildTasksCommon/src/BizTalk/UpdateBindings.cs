/*
 * Rewrites a BizTalk bindings XML file so that its assembly references match the assemblies found
 * in the configured directories. It then saves the result to DestinationBindingsFile or back over
 * the source. OnExecute runs a fixed set of XPath queries from the BindingInfo root and hands each
 * matched element to an updater. Each updater asks the base class TryGetAssembly for the current
 * name, version, culture and public key token. Elements whose assembly cannot be found are left as
 * they were.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using NORSAVAN.BuildTasks.Common.IO;
using NORSAVAN.Common.Extensions;
using Microsoft.Build.Framework;

namespace NORSAVAN.BuildTasks.Common.BizTalk
{
	public class UpdateBindings : UpdateQualifiedNameBase
	{
		[Required]
		public string SourceBindingsFile { get; set; }
		public string DestinationBindingsFile { get; set; }

		protected override bool OnExecute()
		{
			Log.LogMessage(string.Format("Loading Source Bindings \"{0}\"", SourceBindingsFile));
			var bindings = new XmlDocument();
			bindings.Load(SourceBindingsFile);
			var root = bindings.SelectSingleNode("/BindingInfo");

			UpdateElements(root, "//ModuleRef", UpdateModuleReferenceNode);
			UpdateElements(root, "//SendPortRef", UpdateSendPort);
			UpdateElements(root, "//SendPort", UpdateSendPort);

			var typeDefinitions = new Dictionary<string, string>
			{
				{"//Schema", "AssemblyQualifiedName"},
				{"//TransmitPipeline", "FullyQualifiedName"},
				{"//ReceivePipeline", "FullyQualifiedName"},
				{"//SendPipeline", "FullyQualifiedName"}
			};

			// Each entry pairs an XPath with the attribute that holds an assembly-qualified type
			// name. For example, Schema elements are rewritten through their AssemblyQualifiedName
			// attribute.
			typeDefinitions.ForEach(path => UpdateElements(root, path.Key, (element) => UpdateQualifiedNameAttribute(element, path.Value)));

			Log.LogMessage(string.Format("Writing Destination Bindings \"{0}\"", SourceBindingsFile));
			// An empty or whitespace destination means the source file is overwritten in place.
			bindings.Save(string.IsNullOrWhiteSpace(DestinationBindingsFile) ? SourceBindingsFile : DestinationBindingsFile);

			return true;
		}

		private void UpdateElements(XmlNode node, string xpath, System.Action<XmlElement> updateFunction)
		{
			var nodes = node.SelectNodes(xpath);
			if (nodes == null) return;
			Log.LogMessage("Updating " + xpath);
			nodes.OfType<XmlElement>().ForEach(updateFunction);
		}

		private void UpdateSendPort(XmlElement serviceReferenceNode)
		{
			if (!serviceReferenceNode.HasAttribute("Name"))
				return;

			// Send port names are underscore-separated; parts[0] is looked up as the assembly
			// name, and parts[3] must exist when that lookup succeeds.
			var parts = serviceReferenceNode.GetAttribute("Name").Split('_');
			VisualizedAssemblyName assemblyName;
			if (TryGetAssembly(parts[0], out assemblyName))
			{
				var newReference = string.Format("{0}_{1}_{2}_{3}_{4}", assemblyName.Name, assemblyName.Version, assemblyName.Name, parts[3], assemblyName.PublicKey);
				serviceReferenceNode.SetAttribute("Name", newReference);
			}
		}

		private void UpdateModuleReferenceNode(XmlElement moduleNode)
		{
			if (!moduleNode.HasAttribute("Name"))
				return;

			VisualizedAssemblyName assemblyName;
			if (TryGetAssembly(moduleNode.GetAttribute("Name"), out assemblyName))
			{
				SetAttribute(moduleNode, "FullName", assemblyName.FullName);
				SetAttribute(moduleNode, "Version", assemblyName.Version);
				SetAttribute(moduleNode, "Culture", assemblyName.Culture);
				SetAttribute(moduleNode, "PublicKeyToken", assemblyName.PublicKey);
			}
		}

		private void UpdateQualifiedNameAttribute(XmlElement element, string attributeName)
		{
			if (!element.HasAttribute(attributeName))
				return;

			var value = element.GetAttribute(attributeName);
			if (string.IsNullOrEmpty(value.Trim()))
				return;

			VisualizedAssemblyName assemblyName;
			var splitted = value.Split(',');
			// The value is read as "Type, Assembly, ..." and the second comma part is the simple
			// assembly name. The type part is kept, and everything after it is replaced by the
			// resolved FullName.
			if (TryGetAssembly(splitted[1].Trim(), out assemblyName))
			{
				element.SetAttribute(attributeName, string.Format("{0}, {1}", splitted[0], assemblyName.FullName));
			}
		}

		/// <summary>
		/// Only attributes the element already has are overwritten, so a ModuleRef never gains new
		/// attributes.
		/// </summary>
		private static void SetAttribute(XmlElement element, string name, string value)
		{
			if (element.HasAttribute(name))
				element.SetAttribute(name, value);
		}
	}
}
