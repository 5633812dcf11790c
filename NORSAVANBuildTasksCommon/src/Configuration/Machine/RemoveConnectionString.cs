/*
 * Removes the connection string element located by AlterConnectionStringBase from its
 * connectionStrings parent, and returns false without changes when no such element was found.
 */
namespace NORSAVAN.BuildTasks.Common.Configuration.Machine
{
    using System.Xml;

    public class RemoveConnectionString : AlterConnectionStringBase
    {
        protected override bool AlterConnectionStrings(XmlElement connectionStringsNode, XmlElement specifiedConnectionStringNode)
        {
            if (specifiedConnectionStringNode == null)
            {
                return false;
            }
            connectionStringsNode.RemoveChild(specifiedConnectionStringNode);
            return true;
        }
    }
}
