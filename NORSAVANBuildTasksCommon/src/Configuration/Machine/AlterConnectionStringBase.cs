/*
 * Provides the shared steps for tasks that edit the connectionStrings section of the file named by
 * MainConfigFile. OnExecute loads the XML, finds or creates the section, and looks up the add
 * element whose name attribute equals Name. It hands both nodes to the abstract
 * AlterConnectionStrings and writes the document back only when that method returns true. A
 * missing file logs an error and fails the task.
 */
namespace NORSAVAN.BuildTasks.Common.Configuration.Machine
{
    using System.IO;
    using System.Xml;
    using NORSAVAN.BuildTasks.Common.Properties;
    using NORSAVAN.Common.Extensions;
    using Microsoft.Build.Framework;

    public abstract class AlterConnectionStringBase : MachineConfigBase
    {
        public const string ConnectionStringElementName = "add";

        public const string AttributeName = "name";

        public const string AttributeConnectionString = "connectionString";

        private const string _xpathConnectionString = "/configuration/connectionStrings";

        /// <summary>
        /// The {0} placeholder takes Name as it stands, inside single quotes.
        /// </summary>
        private const string _xpathItem = "/configuration/connectionStrings/add[@name='{0}']";

        #region Properties

        [Required]
        public string Name { get; set; }

        #endregion Properties

        #region Methods (Overrides)

        /// <summary>
        /// Because this method is sealed, derived tasks supply only AlterConnectionStrings, while
        /// the file check, loading and saving stay here.
        /// </summary>
        protected sealed override bool OnExecute()
        {
            var file = new FileInfo(this.MainConfigFile);
            if (file.Exists)
            {
                var document = new XmlDocument();
                document.Load(file.FullName);
                // A missing section is created; the named entry may be null when it is absent, and
                // the override has to deal with that.
                var connectionStringsNode = document.SelectSingleNode(_xpathConnectionString) as XmlElement
                    ?? document.DocumentElement.CreateAndAppendElement("connectionStrings");
                var connectionStringNode = document.SelectSingleNode(string.Format(_xpathItem, this.Name)) as XmlElement;
                var shouldSave = this.AlterConnectionStrings(connectionStringsNode, connectionStringNode);
                if (shouldSave)
                {
                    base.Log.LogMessage(Resources.MachineConfigUpdatedMessage, file.FullName);
                    document.Save(file.FullName);
                }
                // Returns true even when nothing was saved, so an override that makes no change
                // does not fail the build.
                return true;
            }
            base.Log.LogError(string.Format(Resources.FileNotFoundMessage, file.FullName));
            return false;
        }

        #endregion Methods (Overrides)

        #region Methods

        /// <summary>
        /// Receives the existing or newly created section, plus the matching entry or null, and
        /// returns whether the document must be saved. Both nodes belong to the loaded document, so
        /// any edits made to them are what gets written to disk.
        /// </summary>
        protected abstract bool AlterConnectionStrings(
            XmlElement connectionStringsNode,
            XmlElement specifiedConnectionStringNode);

        #endregion Methods
    }
}
