using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Channels;
using System.Xml;


namespace Osci.WsSecurityPolicy
{
    /// <summary>
    /// Holds information about a message's parts that needs to be signed or encrypted.
    /// </summary>
    internal class PolicyProtectionRequirements
    {
        /// <summary>
        /// Creates a new object holding no information.
        /// </summary>
        public PolicyProtectionRequirements()
        {
            // With an empty union, every query answers from this object's own lists and flags
            // only.
            _union = Enumerable.Empty<PolicyProtectionRequirements>();
        }


        /// <summary>
        /// Keeps the array by reference; a later change to that array changes what this object
        /// reports.
        /// </summary>
        private PolicyProtectionRequirements(params PolicyProtectionRequirements[] requirements)
        {
            _union = requirements;
        }


        /// <summary>
        /// Merges the contents of the specified objects' to one new,
        /// conjuctive object. If one of the objects in the collection 
        /// requires signing of the body, this new object requires it as well.
        /// </summary>
        public static PolicyProtectionRequirements Union(params PolicyProtectionRequirements[] requirements)
        {
            // The result has empty lists of its own, so Add and Set calls on it only affect the
            // result, while the merged objects stay live: a later change to one of them shows
            // through here. Only one level is consulted, since the merged objects' own unions are
            // not searched.
            return new PolicyProtectionRequirements(requirements);
        }


        /// <summary>
        /// Stores that the specificed header needs to be protected.
        /// </summary>
        /// <param name="level">
        /// Signing or encryption.
        /// </param>
        /// <param name="headerName">
        /// The name of the header to be protect.
        /// </param>
        /// <param name="namespace">
        /// The namespace of the header to be protected.
        /// </param>
        public void AddProtectedPart(PolicyProtectionLevel level, string headerName, string @namespace)
        {
            if (string.IsNullOrEmpty(headerName))
            {
                throw new ArgumentException("Value must not be null or an empty string.", "headerName");
            }
            if (string.IsNullOrEmpty(@namespace))
            {
                throw new ArgumentException("Value must not be null or an empty string.", "namespace");
            }

            switch (level)
            {
                case PolicyProtectionLevel.Sign:
                    // Duplicates are kept; matching uses Any, so a second entry changes nothing.
                    _signedHeaders.Add(new XmlQualifiedName(headerName, @namespace));
                    break;
                case PolicyProtectionLevel.Encrypt:
                    _encryptedHeaders.Add(new XmlQualifiedName(headerName, @namespace));
                    break;
                default:
                    // Only Sign and Encrypt are accepted; any other value throws, even though the
                    // arguments were valid.
                    throw new NotSupportedException();
            }
        }


        /// <summary>
        /// Stores that all headers using the specified namespace need to be protected.
        /// </summary>
        /// <param name="level">
        /// Signing or encryption.
        /// </param>
        /// <param name="namespace">
        /// The namespace all headers to be protected are using.
        /// </param>
        public void AddProtectedPart(PolicyProtectionLevel level, string @namespace)
        {
            if (string.IsNullOrEmpty(@namespace))
            {
                throw new ArgumentException("Value must not be null or an empty string.", "namespace");
            }

            switch (level)
            {
                case PolicyProtectionLevel.Sign:
                    _signedNamespaces.Add(@namespace);
                    break;
                case PolicyProtectionLevel.Encrypt:
                    _encryptedNamespaces.Add(@namespace);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }


        /// <summary>
        /// Stores that the body of the protected message must be protected.
        /// </summary>
        /// <param name="level">
        /// Signing or encryption.
        /// </param>
        public void SetBodyProtection(PolicyProtectionLevel level)
        {
            switch (level)
            {
                case PolicyProtectionLevel.Sign:
                    MustSignBody = true;
                    break;
                case PolicyProtectionLevel.Encrypt:
                    MustEncryptBody = true;
                    break;
                default:
                    throw new NotSupportedException();
            }
        }


        /// <summary>
        /// Indicates whether the body of the protected message has to be signed.
        /// </summary>
        public bool MustSignBody
        {
            get
            {
                // True if this object or any directly merged object sets the flag. Once set, a
                // flag can never be cleared, because the setter is private and only ever assigns
                // true.
                return _mustSignBody || _union.Any((p) => p._mustSignBody);
            }
            private set
            {
                _mustSignBody = value;
            }
        }
        bool _mustSignBody;


        /// <summary>
        /// Indicates whether the body of the protected message has to be encrypted.
        /// </summary>
        public bool MustEncryptBody
        {
            get
            {
                return _mustEncryptBody || _union.Any((p) => p._mustEncryptBody);
            }
            private set
            {
                _mustEncryptBody = value;
            }
        }
        bool _mustEncryptBody;


        /// <summary>
        /// Indicates whether the specified header has to be signed.
        /// </summary>
        public bool IsSignatureRequired(MessageHeaderInfo header)
        {
            // A header matches when its whole namespace is listed or its exact name and namespace
            // pair is listed, either here or in a directly merged object.
            return MustSignEntireNamespaceOrSpecificHeader(header) ||
                _union.Any((p) => p.MustSignEntireNamespaceOrSpecificHeader(header));
        }


        private bool MustSignEntireNamespaceOrSpecificHeader(MessageHeaderInfo header)
        {
            // Comparison is ordinal string equality, so namespace URIs must match exactly,
            // including any trailing slash.
            return _signedNamespaces.Contains(header.Namespace) ||
                _signedHeaders.Any((h) => h.Name == header.Name && h.Namespace == header.Namespace);
        }


        /// <summary>
        /// Indicates whether the specified header has to be encrypted.
        /// </summary>
        public bool IsEncryptionRequired(MessageHeaderInfo header)
        {
            return MustEncryptEntireNamespaceOrSpecificHeader(header) ||
                _union.Any((p) => p.MustEncryptEntireNamespaceOrSpecificHeader(header));
        }


        private bool MustEncryptEntireNamespaceOrSpecificHeader(MessageHeaderInfo header)
        {
            return _encryptedNamespaces.Contains(header.Namespace) ||
                _encryptedHeaders.Any((h) => h.Name == header.Name && h.Namespace == header.Namespace);
        }


        readonly List<string> _signedNamespaces = new List<string>();
        readonly List<string> _encryptedNamespaces = new List<string>();
        readonly List<XmlQualifiedName> _signedHeaders = new List<XmlQualifiedName>();
        readonly List<XmlQualifiedName> _encryptedHeaders = new List<XmlQualifiedName>();
        readonly IEnumerable<PolicyProtectionRequirements> _union;
    }
}
