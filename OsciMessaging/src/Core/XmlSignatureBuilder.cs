using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using Security.Cryptography;

namespace Osci.Messaging.Core
{
    /// <summary>
    /// Creates the signature with the specified cert information and references.
    /// </summary>
    public class XmlSignatureBuilder : IEnumerable
    {
        private readonly List<KeyValuePair<string, Stream>> _parts = new List<KeyValuePair<string, Stream>>();
        private const string _xmlDsigSha256Url = "http://www.w3.org/2001/04/xmlenc#sha256";
        private const string _xmlDsigRsaSha256Url = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
        private const int _requiredCspType = 24; // PROV_RSA_AES

        /// <summary>
        /// Adds the specified ID and <see cref="Stream"/> data.
        /// </summary>
        /// <param name="id">The ID of the signature reference.</param>
        /// <param name="data">The data to sign.</param>
        /// <exception cref="System.ArgumentException">Thrown when id is null or the empty string.</exception>
        /// <exception cref="System.ArgumentNullException">Thrown when data is null.</exception>
        public void Add(string id, Stream data)
        {
            // Each id becomes a reference URI; duplicates are not rejected and yield one reference
            // per entry.
            if (string.IsNullOrEmpty(id))
                throw new ArgumentException("id is null or the empty string.");
            if (data == null)
                throw new ArgumentNullException("data");
            // The stream is stored, not copied, and is read later by CreateSignature, so the
            // caller must keep it open and readable until then.
            _parts.Add(new KeyValuePair<string, Stream>(id, data));
        }

        ///<summary>
        ///Creates a signature using the specified key and certificate data.
        ///</summary>
        ///
        ///<returns>
        ///A signature using the specified key and certificate data.
        ///</returns>
        ///
        ///<param name="certificateData">The X509 certificate data to use for signing.</param>
        ///<param name="signingKey">The key to use for signing the signature.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when certificateData or signingKey is null.</exception>
        /// <exception cref="System.ArgumentException">Thrown when signing key is not a <see cref="RSACryptoServiceProvider"/> or the CSP key container info provider type is not the required PROV_RSA_AES.</exception>
        public Signature CreateSignature(KeyInfoX509Data certificateData, AsymmetricAlgorithm signingKey)
        {
            if (certificateData == null)
                throw new ArgumentNullException("certificateData");
            if (signingKey == null)
                throw new ArgumentNullException("signingKey");
            if (!(signingKey is RSACryptoServiceProvider))
                throw new ArgumentException("Signing key CSP must be RSACryptoServiceProvider.");
            // The provider type must be PROV_RSA_AES because other RSA providers may not support
            // SHA-256 signing.
            if (((RSACryptoServiceProvider) signingKey).CspKeyContainerInfo.ProviderType != _requiredCspType)
                throw new ArgumentException(string.Format("Wrong signing key CSP provider type. Required: PROV_RSA_AES ({0}), actual: {1}.", _requiredCspType, ((RSACryptoServiceProvider) signingKey).CspKeyContainerInfo.ProviderType));
            return CreateSignature(certificateData, signingKey, CreateReferences());
        }

        /// <summary>
        /// Creates a collection of <see cref="Reference"/> to sign.
        /// </summary>
        private IEnumerable<Reference> CreateReferences()
        {
            // The query is deferred, so streams are read only when SignedXml computes digests;
            // parts added before that point are included, and each stream is consumed from its
            // current position.
            return _parts.Select(part => new Reference(part.Value)
                                             {
                                                 Uri = part.Key,
                                                 DigestMethod = _xmlDsigSha256Url
                                             });
        }

        /// <summary>
        /// Creates a <see cref="Signature"/> using the specified data, key, and references.
        /// </summary>
        /// <param name="certificateData">The key info X509 data, certificate.</param>
        /// <param name="signingKey">Key that supports AES encryption type.</param>
        /// <param name="references">The references.</param>
        /// <returns>A signature.</returns>
        private static Signature CreateSignature(KeyInfoX509Data certificateData, AsymmetricAlgorithm signingKey, IEnumerable<Reference> references)
        {
            // Registers the RSA-SHA256 description under its URI so SignedXml can resolve the
            // signature method; it runs on every call, which is harmless since it re-registers the
            // same mapping.
            CryptoConfig.AddAlgorithm(typeof (RSAPKCS1SHA256SignatureDescription), _xmlDsigRsaSha256Url);

            var signedXml = new SignedXml();
            signedXml.SignedInfo.SignatureMethod = _xmlDsigRsaSha256Url;
            // Canonical XML with comments, so comments inside the signed info count toward the
            // signature value.
            signedXml.SignedInfo.CanonicalizationMethod = "http://www.w3.org/TR/2001/REC-xml-c14n-20010315#WithComments";
            signedXml.KeyInfo = new KeyInfo();
            signedXml.KeyInfo.AddClause(certificateData);
            signedXml.SigningKey = signingKey;

            // References keep the order in which parts were added, which fixes their order in
            // SignedInfo.
            foreach (Reference reference in references)
            {
                signedXml.AddReference(reference);
            }
            // Reads every part stream and digests it with SHA-256; an exception from a stream or
            // key surfaces here and no signature is returned.
            signedXml.ComputeSignature();
            return signedXml.Signature;
        }

        /// <summary>
        /// Enumerates id/stream pairs, which lets the class take collection-initializer syntax with
        /// Add(id, data).
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return _parts.GetEnumerator();
        }
    }
}
