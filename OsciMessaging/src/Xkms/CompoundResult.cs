/*
 * Builds or reads an XKMS CompoundResult: a set of ValidateResult entries with one XML signature
 * over them. The public constructors check their arguments and call Initialize. Initialize
 * prepares the facade list, appends each result to both the list and Inner.Items, then serializes
 * every result, signs those streams keyed by each result's Id and stores the signature. A facade
 * around an existing proxy instead wraps Inner.Items and parses Inner.Signature lazily on first
 * read. Results and signature are each kept in a field and in Inner, and every writer updates
 * both.
 */
namespace Osci.Messaging.Xkms
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography.X509Certificates;
    using System.Security.Cryptography.Xml;
    using Osci.Messaging.Core;
    using Osci.Messaging.Serialization;
    using XkmsProxy = Osci.ProxyTypes.Xkms;

    public class CompoundResult : 
        FacadeType<XkmsProxy.CompoundResultType>,
        IEnumerable<ValidateResult>
    {
        /// <summary>
        /// Null until first needed; after that it mirrors Inner.Items in the same order.
        /// </summary>
        private List<ValidateResult> _validationResults;

        /// <summary>
        /// Caches the created or parsed signature, whose XML is held in Inner.Signature.
        /// </summary>
        private Signature _signature;

        /// <exception cref="ArgumentNullException">
        /// <paramref name="signatureCertificate"/> is <c>null</c>.
        /// -or-
        /// <paramref name="validationResults"/> is <c>null</c>.
        /// -or-
        /// <paramref name="validationResults"/> contains a <c>null</c> element.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="signatureCertificate"/> does not contain a private key.
        /// </exception>
        public CompoundResult(X509Certificate2 signatureCertificate, IEnumerable<ValidateResult> validationResults)
        {
            if (signatureCertificate == null)
            {
                throw new ArgumentNullException("signatureCertificate");
            }

            // The private key is required because the constructor signs with
            // signatureCertificate.PrivateKey.
            if (!signatureCertificate.HasPrivateKey)
            {
                throw new ArgumentException("Certificate must contain a private key.");
            }

            if (validationResults == null)
            {
                throw new ArgumentNullException("validationResults");
            }

            // Null elements are rejected before anything is stored. The sequence is enumerated
            // again when adding and when signing, so every pass must yield the same items for the
            // signed results to match the stored ones.
            if (validationResults.Any(r => r == null))
            {
                throw new ArgumentNullException("validationResults");
            }

            // Wrapping the certificate as KeyInfoX509Data lets this path share Initialize with the
            // key-based constructor.
            Initialize(
                new KeyInfoX509Data(signatureCertificate),
                signatureCertificate.PrivateKey,
                validationResults);
        }

        /// <exception cref="ArgumentNullException">
        /// <paramref name="certificateData"/> is <c>null</c>.
        /// -or-
        /// <paramref name="signingKey"/> is <c>null</c>.
        /// -or-
        /// <paramref name="validationResults"/> is <c>null</c>.
        /// -or-
        /// <paramref name="validationResults"/> contains a <c>null</c> element.
        /// </exception>
        public CompoundResult(
            KeyInfoX509Data certificateData, 
            System.Security.Cryptography.AsymmetricAlgorithm signingKey, 
            IEnumerable<ValidateResult> validationResults)
        {
            if (certificateData == null)
            {
                throw new ArgumentNullException("certificateData");
            }

            if (signingKey == null)
            {
                throw new ArgumentNullException("signingKey");
            }

            if (validationResults == null)
            {
                throw new ArgumentNullException("validationResults");
            }

            // Same checks and multiple-pass rule as the certificate constructor.
            if (validationResults.Any(r => r == null))
            {
                throw new ArgumentNullException("validationResults");
            }

            Initialize(certificateData, signingKey, validationResults);
        }

        internal CompoundResult()
        {
        }

        private void Initialize(
            KeyInfoX509Data certificateData, 
            System.Security.Cryptography.AsymmetricAlgorithm signingKey, 
            IEnumerable<ValidateResult> validationResults)
        {
            // Must come before AddValidationResults, which adds to _validationResults without
            // checking it for null.
            InitializeValidationResults();
            AddValidationResults(validationResults);
            // The signature is created last, from the same results that were just added.
            SetSignature(certificateData, signingKey, validationResults);
        }

        private void AddValidationResults(IEnumerable<ValidateResult> validationResults)
        {
            foreach (var result in validationResults)
            {
                _validationResults.Add(result);
                // Each add assigns back from CreateExpanded, keeping Inner.Items in step with the
                // facade list.
                Inner.Items = ArrayHelper.CreateExpanded(Inner.Items, result.Inner);
            }
        }

        private void SetSignature(
            KeyInfoX509Data certificateData, 
            System.Security.Cryptography.AsymmetricAlgorithm signingKey, 
            IEnumerable<ValidateResult> validationResults)
        {
            var streams = new List<Stream>();
            try
            {
                // Each result is serialized from its proxy form without an XML declaration; the
                // finally block closes the streams whether signing succeeds or throws.
                streams.AddRange(validationResults.Select(result => XmlStream.CreateFrom(result.ConvertToProxyType(), omitXmlDeclaration: true)));

                var signatureBuilder = new XmlSignatureBuilder();

                // Index i pairs the i-th result's Id with the i-th stream, so the sequence must
                // keep the same order on each pass; Count and ElementAt enumerate it again.
                for (int i = 0; i < validationResults.Count(); i++)
                {
                    signatureBuilder.Add(validationResults.ElementAt(i).Id, streams[i]);
                }

                // Setting through the property fills both the cached Signature and
                // Inner.Signature.
                Signature = signatureBuilder.CreateSignature(certificateData, signingKey);
            }
            finally
            {
                foreach (var stream in streams)
                {
                    try
                    {
                        // Close errors are swallowed, so one failing stream neither stops the
                        // others from closing nor hides an exception thrown during signing.
                        stream.Close();
                    }
                    catch
                    {
                    }
                }
            }
        }

        public IEnumerable<ValidateResult> ValidationResults
        {
            get
            {
                // Wraps Inner.Items on first read when the facade was loaded rather than built.
                InitializeValidationResults();
                return _validationResults;
            }
        }

        public Signature Signature
        {
            get
            {
                if (_signature == null)
                {
                    // Only the first element of Inner.Signature is used. If none is found, the
                    // signature stays null and is looked up again on the next read.
                    var signatureXmlElement = ArrayHelper.FirstOrDefault(Inner.Signature);
                    if (signatureXmlElement != null)
                    {
                        var signature = new Signature();
                        signature.LoadXml(signatureXmlElement);
                        _signature = signature;
                    }
                }

                return _signature;
            }

            private set
            {
                _signature = value;
                Inner.Signature = 
                    value == null ? null : new[] { value.GetXml() };
            }
        }

        #region IEnumerable

        public IEnumerator<ValidateResult> GetEnumerator()
        {
            return ValidationResults.GetEnumerator();
        }

        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        private void InitializeValidationResults()
        {
            if (_validationResults == null)
            {
                // Example: a proxy with three items yields three new ValidateResult facades in the
                // same order; a null Items array yields an empty list.
                _validationResults =
                    Inner.Items == null ?
                        new List<ValidateResult>() :
                        Inner.Items.Select(
                            r => (ValidateResult)FacadeType.CreateInstance(typeof(ValidateResult), r)).ToList();
            }
        }
    }
}
