/*
 * Replaces all child content of the XML node passed to OnExecute(XmlNode) with Text, and always
 * reports success.
 */
namespace NORSAVAN.BuildTasks.Common.Xml
{
    using System.Xml;
    using Microsoft.Build.Framework;

    public sealed class UpdateElementText : XmlTaskBase
    {
        #region Properties

        public string Text { get; set; }

        #endregion Properties

        #region Methods (Overrides)

        protected override bool OnExecute(XmlNode node)
        {
            node.InnerText = this.Text;
            return true;
        }

        #endregion Methods (Overrides)
    }
}
