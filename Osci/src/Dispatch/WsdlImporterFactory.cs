using System.Collections.Generic;
using System.Linq;
using System.Configuration;
using System.ServiceModel.Description;
using Osci.WsSecurityPolicy;


namespace Osci.Dispatch
{
    /// <summary>
    /// Constructs a customized <see cref="WsdlImporter" />.
    /// </summary>
    static class WsdlImporterFactory
    {
        /// <summary>
        /// Consructs a customized <see cref="WsdlImporter" />.
        /// </summary>
        /// <param name="metadata">
        /// A <see cref="MetadataSet" /> object holding information about the service to talk with.
        /// </param>
        /// <param name="policyProtectionRequirements">
        /// An object carrying information about the protection of messages in this conversation.
        /// </param>
        public static WsdlImporter CreateWsdlImporter(
            MetadataSet metadata, 
            PolicyProtectionRequirementsCollection policyProtectionRequirements)
        {
            WsdlImporter importer = new WsdlImporter(metadata);

            // Register policy import extensions during AddBindingElements.
            // Also consider the appSettings.
            var extensions = new List<KeyValuePair<string, IPolicyImportExtension>>()
            {
                new KeyValuePair<string, IPolicyImportExtension>("Osci2StarterKit.UseWsSecurityPolicy12ClaimsImportPreprocessor",
                    new WsSecurityPolicy12ClaimsImportPreprocessor()),
                new KeyValuePair<string, IPolicyImportExtension>
                ("Osci2StarterKit.UseWsSecurityPolicy12ProtectionAssertionsImporter",
                    new WsSecurityPolicy12ProtectionAssertionsImporter(policyProtectionRequirements))
            };

            // Extensions are inserted at the front in list order, so they run before the
            // importer's built-in policy importers and the claims preprocessor runs first.
            int i = 0;
            foreach (var extension in extensions.Where((extension)
                        => UseExtension(extension.Key)))
            {
                // Each extension can be switched off with an appSettings key of the same name.
                importer.PolicyImportExtensions.Insert(i, extension.Value);
                i++;
            }

            return importer;
        }


        private static bool UseExtension(string appConfigKey)
        {
            bool value;
            // A missing or unparsable value, for example "yes", counts as enabled; only "false"
            // (case-insensitive) disables the extension.
            if (bool.TryParse(ConfigurationManager.AppSettings[appConfigKey], out value))
                return value;
            else return true;
        }
    }
}
