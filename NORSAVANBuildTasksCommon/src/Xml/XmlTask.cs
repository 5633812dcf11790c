using System.IO;
using System.Xml;
using Microsoft.Build.Framework;

namespace NORSAVAN.BuildTasks.Common.Xml
{
    /// <summary>
    /// Abstract class helping the implementation of xml editing tasks
    /// </summary>
    public abstract class XmlTaskBase : TaskBase
    {
        /// <summary>
        /// Gets or sets the file.
        /// </summary>
        /// <value>The file.</value>
        [Required]
        public string File { get; set; }

        /// <summary>
        /// Gets or sets the name of the node.
        /// </summary>
        /// <value>The name of the node.</value>
        [Required]
        public string XPath { get; set; }

        /// <summary>
        /// Callback of a subclass
        /// </summary>
        protected override bool OnExecute()
        {
            Log.LogMessage("Updating " + File + " -> " + XPath);
            var file = new FileInfo(File);
            if (file.Exists)
            {
                XmlDocument document = XmlHelper.GetXmlDocument(file);
                // Only the first node matching the XPath is passed on.
                XmlNode node = document.SelectSingleNode(XPath);
                if(node==null)
                {
                    Log.LogError("There is no node that matches the the xpath " + XPath);
                    return false;
                }
                //Special code goes here
                bool success = OnExecute(node);
                XmlHelper.SaveXmlDocument(file, document);
                return success;
            }
            // A missing file is an error here.
            Log.LogError("XML File " + File + " not found!");
            return false;
        }

        /// <summary>
        /// Callback of a subclass
        /// </summary>
        protected abstract bool OnExecute(XmlNode node);
    }

    /// <summary>
    /// Update all attribute in a node|element
    /// </summary>
    public sealed class UpdateAttributeValue : XmlTaskBase
    {
        /// <summary>
        /// Gets or sets the key.
        /// </summary>
        /// <value>The key.</value>
        [Required]
        public string Key { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public string Value { get; set; }

        /// <summary>
        /// Callback of a subclass
        /// </summary>
        protected override bool OnExecute(XmlNode node)
        {
            // The cast throws if the XPath selects a non-element such as an attribute or text
            // node. TaskBase then reports failure.
            var element = (XmlElement)node;
            element.SetAttribute(Key,Value);
            return true;
        }
    }

    /// <summary>
    /// exists
    /// </summary>
    public class NodeExists:TaskBase
    {
        /// <summary>
        /// Gets or sets the file.
        /// </summary>
        /// <value>The file.</value>
        [Required]
        public string File { get; set; }

        /// <summary>
        /// Gets or sets the name of the node.
        /// </summary>
        /// <value>The name of the node.</value>
        [Required]
        public string XPath { get; set; }

        /// <summary>
        /// Gets  a value indicating whether this <see cref="NodeExists"/> is exists.
        /// </summary>
        /// <value><c>true</c> if exists; otherwise, <c>false</c>.</value>
        [Output]
        public bool Exists { get; private set; }

        /// <summary>
        /// Callback of a subclass
        /// </summary>
        protected override bool OnExecute()
        {
            var file = new FileInfo(File);
            if (file.Exists)
            {
                XmlDocument document = XmlHelper.GetXmlDocument(file);
                XmlNode node = document.SelectSingleNode(XPath);
                // Only a missing file is an error; a missing node just sets Exists to false.
                Exists = node!=null;
                return true;
            }
            Log.LogError("XML File " + File + " not found!");
            return false;
        }
    }
}
