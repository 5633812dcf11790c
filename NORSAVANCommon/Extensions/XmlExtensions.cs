using System.Xml;

namespace NORSAVAN.Common.Extensions
{
	/// <summary>
	/// Extension methods for XML nodes.
	/// </summary>
	public static class XmlExtensions
	{
		/// <summary>
		/// Creates an element without a namespace and appends it as the last child of parent,
		/// which may be the document itself.
		/// </summary>
		public static XmlElement CreateAndAppendElement(this XmlNode parent, string name)
		{
			var document = parent as XmlDocument ?? parent.OwnerDocument;
			var element = document.CreateElement(name);
			parent.AppendChild(element);
			return element;
		}

		/// <summary>
		/// True when the element has the attribute and its value equals value (ordinal).
		/// </summary>
		public static bool IsAttributeEqual(this XmlElement element, string name, string value)
		{
			return element.HasAttribute(name) && element.GetAttribute(name) == value;
		}
	}
}
