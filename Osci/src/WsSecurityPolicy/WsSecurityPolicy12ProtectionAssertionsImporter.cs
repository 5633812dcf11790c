/*
 * Reads WS-SecurityPolicy 1.2 SignedParts and EncryptedParts assertions during WCF metadata import
 * and records which body and headers must be signed or encrypted. ImportPolicy walks binding,
 * operation and message assertions and passes each one to ProcessAssertion, together with a
 * delegate for its scope's entry. ProcessParts then writes the Body and Header findings into that
 * PolicyProtectionRequirements. The results land in the collection given to the constructor, and a
 * failing assertion is reported as an import error instead of stopping the import.
 */
using System;
using System.Xml;
using System.ServiceModel.Description;

namespace Osci.WsSecurityPolicy
{
    /// <summary>
    /// Which protection a SignedParts (Sign) or EncryptedParts (Encrypt) assertion asks for.
    /// </summary>
    internal enum PolicyProtectionLevel
    {
        Sign,
        Encrypt
    };

    internal class WsSecurityPolicy12ProtectionAssertionsImporter : IPolicyImportExtension
    {
        /// <summary>
        /// Supplied by the caller; this importer only adds to it.
        /// </summary>
        private readonly PolicyProtectionRequirementsCollection _protectionRequirements;

        private const string _wsSecurityPolicyNamespace = "http://docs.oasis-open.org/ws-sx/ws-securitypolicy/200702";

        public WsSecurityPolicy12ProtectionAssertionsImporter(PolicyProtectionRequirementsCollection protectionRequirements)
        {
            _protectionRequirements = protectionRequirements;
        }

        public void ImportPolicy(MetadataImporter importer, PolicyConversionContext context)
        {
            //  load the WS-SecurityPolicy 1.2 assertions
            foreach (XmlElement assertion in context.GetBindingAssertions())
            {
                // The requirements are passed as a delegate; ProcessParts calls it for every
                // SignedParts or EncryptedParts assertion, so each such assertion creates its entry.
                ProcessAssertion(
                    importer, assertion,
                    () => _protectionRequirements.GetGlobalProtectionRequirements());
            }
            // Operation-level and message-level assertions are read after binding-level ones, into
            // their own entries keyed by operation or by operation and message direction.
            foreach (var operation in context.Contract.Operations)
            {
                foreach (XmlElement assertion in context.GetOperationBindingAssertions(operation))
                {
                    ProcessAssertion(
                        importer, assertion,
                        () => _protectionRequirements.GetOperationProtectionRequirements(operation)
                    );
                }
                foreach (var message in operation.Messages)
                {
                    foreach (XmlElement assertion in context.GetMessageBindingAssertions(message))
                    {
                        ProcessAssertion(
                            importer, assertion,
                            () => _protectionRequirements.GetMessageProtectionRequirements(operation, message)
                        );
                    }
                }
            }
        }

        /// <summary>
        /// Errors are added with isWarning false, and the loop in ImportPolicy continues with the
        /// next assertion.
        /// </summary>
        private void ProcessAssertion(
            MetadataImporter importer, XmlElement assertion,
            Func<PolicyProtectionRequirements> getProtectionRequirements)
        {
            try
            {
                ProcessAssertion(assertion, getProtectionRequirements);
            }
            catch (Exception ex)
            {
                importer.Errors.Add(new MetadataConversionError(
                    "" + this.GetType().Name + ":" + Environment.NewLine + ex.Message, false));
            }
        }

        /// <summary>
        /// Only SignedParts and EncryptedParts in the 200702 namespace are acted on; any other
        /// assertion returns without touching the requirements, so no entry is created for it.
        /// </summary>
        private static void ProcessAssertion(
            XmlElement assertion,
            Func<PolicyProtectionRequirements> getProtectionRequirements)
        {
            var namespaceManager = new XmlNamespaceManager(assertion.OwnerDocument.NameTable);
            namespaceManager.AddNamespace("sp", _wsSecurityPolicyNamespace);

            if (assertion.LocalName == "SignedParts" && assertion.NamespaceURI == _wsSecurityPolicyNamespace)
            {
                ProcessParts(assertion,
                             namespaceManager,
                             getProtectionRequirements, PolicyProtectionLevel.Sign);
            }
            else if (assertion.LocalName == "EncryptedParts" && assertion.NamespaceURI == _wsSecurityPolicyNamespace)
            {
                ProcessParts(assertion,
                             namespaceManager,
                             getProtectionRequirements, PolicyProtectionLevel.Encrypt);
            }
        }

        /// <summary>
        /// Looks only at direct sp:Body and sp:Header children. The delegate is called twice, but
        /// the collection returns the same stored instance each time, so both calls write to one
        /// entry.
        /// </summary>
        private static void ProcessParts(XmlElement protectedPartsRoot, XmlNamespaceManager namespaceManager,
                                         Func<PolicyProtectionRequirements> getProtectionRequirements,
                                         PolicyProtectionLevel policyProtectionLevel)
        {
            ProcessBodyAssertion(protectedPartsRoot.SelectSingleNode("./sp:Body", namespaceManager) as XmlElement, getProtectionRequirements(), policyProtectionLevel);
            ProcessHeaderAssertions(protectedPartsRoot.SelectNodes("./sp:Header", namespaceManager), getProtectionRequirements(), policyProtectionLevel);
        }

        /// <summary>
        /// A null body, meaning no sp:Body child was found, leaves the requirements unchanged.
        /// </summary>
        private static void ProcessBodyAssertion(XmlElement body, PolicyProtectionRequirements protectionRequirements, PolicyProtectionLevel policyProtectionLevel)
        {
            if (body != null)
            {
                protectionRequirements.SetBodyProtection(policyProtectionLevel);
            }
        }

        private static void ProcessHeaderAssertions(XmlNodeList headers, PolicyProtectionRequirements protectionRequirements, PolicyProtectionLevel policyProtectionLevel)
        {
            foreach (XmlElement header in headers)
            {
                // Under WS-SecurityPolicy 1.2, a Header without Name selects every header in the
                // given Namespace, so that case uses the overload without a name.
                if (header.HasAttribute("Name"))
                {
                    protectionRequirements.AddProtectedPart(policyProtectionLevel, header.GetAttribute("Name"),
                                                         header.GetAttribute("Namespace"));
                }
                else
                {
                    protectionRequirements.AddProtectedPart(policyProtectionLevel,
                                                         header.GetAttribute("Namespace"));
                }
            }
        }
    }
}
