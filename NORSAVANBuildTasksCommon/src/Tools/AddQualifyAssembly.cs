/*
 * Makes sure a configuration file holds configuration/runtime/assemblyBinding/qualifyAssembly for
 * PartialName, creating each missing level on the way. It then sets the partialName and fullName
 * attributes and saves the file through XmlHelper. Running the task again updates the same
 * qualifyAssembly element rather than adding another.
 */
namespace NORSAVAN.BuildTasks.Common.Tools
{
    using System.IO;
    using System.Xml;

    using NORSAVAN.Common.Extensions;

    using Microsoft.Build.Framework;

    public class AddQualifyAssembly : TaskBase
    {
        private const string _configuration = "configuration";

        private const string _runtime = "runtime";

        private const string _assemblyBinding = "assemblyBinding";

        private const string _qualifyAssembly = "qualifyAssembly";

        private const string _partialName = "partialName";

        private const string _fullName = "fullName";

        [Required]
        public string FileName { get; set; }

        [Required]
        public string PartialName { get; set; }

        [Required]
        public string FullName { get; set; }

        protected override bool OnExecute()
        {
            var file = new FileInfo(this.FileName);
            var document = XmlHelper.GetXmlDocument(file);
            var configurationNode = document.SelectSingleNode("/" + _configuration);
            if (configurationNode == null)
            {
                configurationNode = document.CreateAndAppendElement(_configuration);
            }
            // Logs True or False to show whether the configuration node was found or created.
            base.Log.LogMessage((configurationNode != null).ToString());
            var runtimeNode = GetOrCreate(configurationNode, _runtime);
            base.Log.LogMessage((runtimeNode != null).ToString());
            var assemblyBindingNode = GetOrCreate(runtimeNode, _assemblyBinding);
            var qualifyAssemblyNode =
                assemblyBindingNode.SelectSingleNode("./" + _qualifyAssembly + "[@" + _partialName + "='" + this.PartialName + "']") as XmlElement;
            if (qualifyAssemblyNode == null)
            {
                qualifyAssemblyNode = assemblyBindingNode.CreateAndAppendElement(_qualifyAssembly);
            }
            // Setting partialName on an element that already matched leaves its value unchanged
            // and gives a newly created element its key.
            qualifyAssemblyNode.SetAttribute(_partialName, this.PartialName);
            qualifyAssemblyNode.SetAttribute(_fullName, this.FullName);
            XmlHelper.SaveXmlDocument(file, document);
            return true;
        }

        /// <summary>
        /// Returns the first direct child with the given name, or appends a new one when none
        /// exists, so repeated runs reuse the levels already present.
        /// </summary>
        private static XmlElement GetOrCreate(XmlNode parent, string element)
        {
            var node = parent.SelectSingleNode("./" + element) as XmlElement;
            if (node == null)
            {
                node = parent.CreateAndAppendElement(element);
            }
            return node;
        }
    }
}
