/*
 * Registers a fully qualified name for a partially named assembly in a .NET configuration file by
 * adding or updating a qualifyAssembly element under configuration/runtime/assemblyBinding.
 * OnExecute loads the file and looks for an entry whose partialName equals PartialName. When there
 * is none, the two CreateElement helpers reuse or create each ancestor before a new entry is
 * appended. The entry's partialName and fullName attributes are then written, and the file is
 * saved back in place.
 */
namespace NORSAVAN.BuildTasks.Common.Configuration
{
    using Microsoft.Build.Framework;
    using System.Xml;

    public class AddQualifiedAssemblyName : TaskBase
    {
        /// <summary>
        /// The {0} placeholder receives PartialName. The tmp prefix is bound to the assembly
        /// binding namespace, because unprefixed XPath names do not match elements in that
        /// namespace.
        /// </summary>
        private const string _xpath = "/configuration/runtime/tmp:assemblyBinding/tmp:qualifyAssembly[@partialName='{0}']";
        private const string _configNodeName = "configuration";
        private const string _runtimeNodeName = "runtime";
        private const string _assemblyBindingNodeName = "assemblyBinding";
        private const string _assemblyBindingNamespace = "urn:schemas-microsoft-com:asm.v1";
        private const string _nodeName = "qualifyAssembly";
        private const string _partialName = "partialName";
        private const string _fullName = "fullName";
        private string _ConfigFile;
        private string _PartialName;
        private string _FullName;

        [Required]
        public string ConfigFile
        {
            get { return _ConfigFile; }
            set { _ConfigFile = value; }
        }

        [Required]
        public string PartialName
        {
            get { return _PartialName; }
            set { _PartialName = value; }
        }

        [Required]
        public string FullName
        {
            get { return _FullName; }
            set { _FullName = value; }
        }

        protected override bool OnExecute()
        {
            base.Log.LogMessage("Updating Configuration " + this.ConfigFile);
            XmlDocument document = new XmlDocument();
            document.Load(this.ConfigFile);

            XmlNamespaceManager nsmgr = new XmlNamespaceManager(document.NameTable);
            nsmgr.AddNamespace("tmp", _assemblyBindingNamespace);
            XmlElement node = document.SelectSingleNode(string.Format(_xpath, this.PartialName), nsmgr) as XmlElement;
            if (node == null)
            {
                // Each step returns the existing child of that name or a newly appended one, so
                // only the missing levels of configuration/runtime/assemblyBinding are added.
                node = CreateElement(document, _configNodeName);
                node = CreateElement(node, _runtimeNodeName);
                node = CreateElement(node, _assemblyBindingNodeName, _assemblyBindingNamespace);
                XmlElement qualifyElement = document.CreateElement(_nodeName, _assemblyBindingNamespace);
                node.AppendChild(qualifyElement);
                node = qualifyElement;
            }

            // A matched entry keeps its position and only has its attributes overwritten, so
            // running the task twice with the same PartialName updates fullName instead of adding
            // a duplicate.
            node.SetAttribute(_partialName, this.PartialName);
            node.SetAttribute(_fullName, this.FullName);

            document.Save(this.ConfigFile);
            return true;
        }

        private static XmlElement CreateElement(XmlNode parent, string name)
        {
            XmlNode node = parent.SelectSingleNode("./" + name);
            if (node == null)
            {
                XmlElement element = parent.OwnerDocument.CreateElement(name);
                parent.AppendChild(element);
                return element;
            }
            return (XmlElement)node;
        }

        private static XmlElement CreateElement(XmlNode parent, string name, string namespaceUri)
        {
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(parent.OwnerDocument.NameTable);
            nsmgr.AddNamespace("tmp", namespaceUri);

            // When several matching children exist, SelectSingleNode returns the first in document
            // order, so a new qualifyAssembly entry goes into that one.
            XmlNode node = parent.SelectSingleNode("./tmp:" + name, nsmgr);
            if (node == null)
            {
                XmlElement element = parent.OwnerDocument.CreateElement(name, namespaceUri);
                parent.AppendChild(element);
                return element;
            }
            return (XmlElement)node;
        }
    }
}
