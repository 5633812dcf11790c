using System;
using System.Linq;
using System.Xml;
using System.ServiceModel.Description;

namespace Osci.WsSecurityPolicy
{
    /// <summary>
    /// Rewrites the imported policy XML in place. Claims inside sp:IssuedToken are moved into the
    /// token request template, so they travel with the token request.
    /// </summary>
    internal class WsSecurityPolicy12ClaimsImportPreprocessor : IPolicyImportExtension
    {
        private const string _wsSecurityPolicyNamespace = "http://docs.oasis-open.org/ws-sx/ws-securitypolicy/200702";
        private const string _wsTrustNamespace = "http://docs.oasis-open.org/ws-sx/ws-trust/200512";

        public void ImportPolicy(MetadataImporter importer, PolicyConversionContext context)
        {
            //  load the WS-SecurityPolicy 1.2 assertions
            foreach (XmlElement assertion in context.GetBindingAssertions())
            {
                // A failing assertion is recorded as a non-fatal import error and the remaining
                // assertions are still processed.
                try
                {
                    ProcessAssertion(assertion);
                }
                catch (Exception ex)
                {
                    importer.Errors.Add(new MetadataConversionError(
                        "" + this.GetType().Name + ":" + Environment.NewLine + ex.Message, false));
                }
            }
        }

        /// <summary>
        /// Searches this assertion only; each IssuedToken's Claims move into that token's own
        /// template.
        /// </summary>
        private static void ProcessAssertion(XmlElement assertion)
        {
            var namespaceManager = new XmlNamespaceManager(assertion.OwnerDocument.NameTable);
            namespaceManager.AddNamespace("sp", _wsSecurityPolicyNamespace);
            namespaceManager.AddNamespace("wst", _wsTrustNamespace);

            //  Intercept all Claim requirements and move them into the WS-Trust Request template
            foreach (var claims in assertion.SelectNodes("descendant-or-self::sp:IssuedToken/wst:Claims", namespaceManager).OfType<XmlElement>().ToList())
            {
                var templateRequest = claims.ParentNode.SelectSingleNode("sp:RequestSecurityTokenTemplate", namespaceManager) as XmlElement;

                // Without a template there is nowhere to move the claims to, so the assertion is
                // reported as an import error and left unchanged.
                if (templateRequest == null)
                {
                    throw new XmlException(string.Format("No RequestSecurityTokenTemplate element found in assertion {0}.", assertion));
                }

                //  remove the Claims element from the Security Policy
                claims.ParentNode.RemoveChild(claims);

                //  add it in the RST
                templateRequest.PrependChild(claims);
            }
        }
    }
}
