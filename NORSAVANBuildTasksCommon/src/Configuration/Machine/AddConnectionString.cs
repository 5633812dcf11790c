/*
 * Adds or updates a named connection string entry through the base class's AlterConnectionStrings
 * hook. The return value tells the caller whether anything changed.
 */
using System.Xml;
using NORSAVAN.Common.Extensions;
using Microsoft.Build.Framework;

namespace NORSAVAN.BuildTasks.Common.Configuration.Machine
{
	public class AddConnectionString : AlterConnectionStringBase
	{
		[Required]
		public string ConnectionString { get; set; }

		protected override bool AlterConnectionStrings(XmlElement connectionStringsNode, XmlElement specifiedConnectionStringNode)
		{
			// When no entry matches Name, a new element is appended and tagged with that name
			// before its value is set.
			if (specifiedConnectionStringNode == null)
			{
				specifiedConnectionStringNode = connectionStringsNode.CreateAndAppendElement(ConnectionStringElementName);
				specifiedConnectionStringNode.SetAttribute(AttributeName, Name);
			}
			// Returning false means the stored value already equals ConnectionString.
			if (specifiedConnectionStringNode.IsAttributeEqual(AttributeConnectionString, ConnectionString))
				return false;
			specifiedConnectionStringNode.SetAttribute(AttributeConnectionString, ConnectionString);
			return true;
		}
	}
}
