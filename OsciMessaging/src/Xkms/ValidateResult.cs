/*
 * Builds and reads an XKMS validate result as a facade over a ValidateResultType proxy. The public
 * constructors check id, service and major code and then write them into the proxy. Scalar
 * properties map directly onto proxy fields, converting result codes to and from strings and byte
 * arrays to and from wrapper types. Key bindings and message extensions are each kept twice: as a
 * lazily built list for reading and as the proxy's array. The Add methods append to both, and
 * together with IEnumerable this lets callers fill an instance with a collection initializer.
 */
namespace Osci.Messaging.Xkms
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Cryptography.Xml;
    using System.Xml;
    using Osci.Messaging.Core;
    using Osci.ProxyTypes.Xkms;

    public class ValidateResult : FacadeType<ValidateResultType>, IEnumerable
    {
        private Signature _signature;
        private List<KeyBinding> _keyBindings;
        private List<XmlElement> _messageExtensions;
        /// <summary>
        /// Uses a freshly generated UniqueId string as the id.
        /// </summary>
        public ValidateResult(string service, ResultMajor resultMajor)
            : this(new UniqueId().ToString(), service, resultMajor)
        {
        }
        /// <summary>
        /// All three arguments are required; a null or empty string, or a null major code, throws
        /// before anything is written to the proxy.
        /// </summary>
        public ValidateResult(string id, string service, ResultMajor resultMajor)
        {
            if (string.IsNullOrEmpty(id))
                throw new System.ArgumentException("id is null or the empty string.");

            if (string.IsNullOrEmpty(service))
                throw new System.ArgumentException("service is null or the empty string.");

            if (resultMajor == null)
                throw new System.ArgumentNullException("resultMajor");

            this.Id = id;
            this.Service = service;
            this.ResultMajor = resultMajor;
        }
        internal ValidateResult()
        {
        }
        public string Id
        {
            get { return this.Inner.Id; }
            private set { this.Inner.Id = value; }
        }
        public ResultMajor ResultMajor
        {
            get
            {
                // Parsed anew on each read, so the result is equal to the stored code but not
                // necessarily the same instance; an unset proxy string makes FromString throw
                // ArgumentException.
                return Xkms.ResultMajor.FromString(this.Inner.ResultMajor);
            }
            private set
            {
                this.Inner.ResultMajor = value.ToString();
            }
        }
        public ResultMinor ResultMinor
        {
            get
            {
                // Null or empty means there is no minor code, and it reads as null; setting null
                // clears the proxy field.
                return string.IsNullOrEmpty(this.Inner.ResultMinor) ? null : Xkms.ResultMinor.FromString(this.Inner.ResultMinor);
            }
            set
            {
                this.Inner.ResultMinor = value == null ? null : value.ToString();
            }
        }
        /// <summary>
        /// Read-only; loaded once from the element that ArrayHelper.FirstOrDefault returns for
        /// Inner.Signature. When that element is null nothing is cached, and each read checks
        /// again.
        /// </summary>
        public Signature Signature
        {
            get
            {
                if (_signature == null)
                {
                    XmlElement signatureElement = ArrayHelper.FirstOrDefault(this.Inner.Signature);
                    if (signatureElement != null)
                    {
                        var signature = new Signature();
                        signature.LoadXml(signatureElement);
                        _signature = signature;
                    }
                }
                return _signature;
            }
        }
        #region KeyBinding Aggregation
        public IEnumerable<KeyBinding> KeyBindings
        {
            get
            {
                InitializeKeyBindings();
                return _keyBindings;
            }
        }
        public void AddKeyBinding(KeyBinding binding)
        {
            if (binding == null)
            {
                throw new System.ArgumentNullException("binding");
            }
            // The list must be built before Inner.KeyBinding is expanded. If it were built
            // afterwards, it would already wrap the new binding, and the Add below would list it
            // twice.
            InitializeKeyBindings();
            _keyBindings.Add(binding);
            // Keeps the proxy array in step with the list, so both hold the same bindings in the
            // same order.
            this.Inner.KeyBinding = this.Inner.KeyBinding.CreateExpanded(binding.Inner);
        }
        public void AddKeyBindings(IEnumerable<KeyBinding> bindings)
        {
            if (bindings == null)
            {
                throw new System.ArgumentNullException("bindings");
            }
            // A null element inside the sequence throws ArgumentNullException from AddKeyBinding,
            // after the earlier elements have already been added.
            foreach (KeyBinding binding in bindings)
            {
                AddKeyBinding(binding);
            }
        }
        public void AddKeyBindings(params KeyBinding[] bindings)
        {
            AddKeyBindings((IEnumerable<KeyBinding>)bindings);
        }
        /// <summary>
        /// Facilitates collection initializers.
        /// </summary>
        public void Add(KeyBinding binding)
        {
            AddKeyBinding(binding);
        }
        #endregion
        #region OpaqueClientData
        public IEnumerable<byte[]> OpaqueClientData
        {
            get 
            {
                // A missing container and a missing data array both read as an empty sequence. The
                // setter stores null only when given null, so an empty input yields a container
                // holding an empty array.
                return this.Inner.OpaqueClientData == null || this.Inner.OpaqueClientData.OpaqueData == null
                    ? Enumerable.Empty<byte[]>()
                    : this.Inner.OpaqueClientData.OpaqueData;
            }
            set 
            {
                if (value == null)
                {
                    this.Inner.OpaqueClientData = null;
                }
                else
                {
                    this.Inner.OpaqueClientData = new OpaqueClientDataType { OpaqueData = value.ToArray() };
                }
            }
        }
        #endregion
        #region MessageExtension Aggregation
        public IEnumerable<XmlElement> MessageExtensions
        {
            get
            {
                InitializeMessageExtensions();
                return _messageExtensions;
            }
        }
        public void AddMessageExtension(XmlElement extension)
        {
            if (extension == null)
            {
                throw new System.ArgumentNullException("extension");
            }
            // Built before the proxy array grows, for the same reason as in AddKeyBinding.
            InitializeMessageExtensions();
            _messageExtensions.Add(extension);
            this.Inner.MessageExtension = this.Inner.MessageExtension.CreateExpanded(extension);
        }
        public void AddMessageExtensions(IEnumerable<XmlElement> extensions)
        {
            if (extensions == null)
            {
                throw new System.ArgumentNullException("extensions");
            }
            foreach (XmlElement extension in extensions)
            {
                AddMessageExtension(extension);
            }
        }
        public void AddMessageExtensions(params XmlElement[] extensions)
        {
            AddMessageExtensions((IEnumerable<XmlElement>)extensions);
        }
        /// <summary>
        /// Second Add overload for collection initializers; the compiler picks between the two
        /// overloads by each element's type.
        /// </summary>
        public void Add(XmlElement extension)
        {
            AddMessageExtension(extension);
        }
        #endregion
        #region ResultType Properties
        public string RequestId
        {
            get { return this.Inner.RequestId; }
            set { this.Inner.RequestId = value; }
        }
        public byte[] RequestSignatureValue
        {
            get { return this.Inner.RequestSignatureValue == null ? null : this.Inner.RequestSignatureValue.Value; }
            // Wraps the bytes in a SignatureValueType; null clears the field.
            set { this.Inner.RequestSignatureValue = value == null ? null : new SignatureValueType { Value = value }; }
        }
        #endregion
        #region MessageAbstractType Properties
        public string Service
        {
            get { return this.Inner.Service; }
            private set { this.Inner.Service = value; }
        }
        public byte[] Nonce
        {
            get { return this.Inner.Nonce; }
            set { this.Inner.Nonce = value; }
        }
        #endregion

        private void InitializeMessageExtensions()
        {
            if (_messageExtensions == null)
            {
                _messageExtensions = this.Inner.MessageExtension == null ? new List<XmlElement>()
                    : this.Inner.MessageExtension.ToList();
            }
        }
        private void InitializeKeyBindings()
        {
            if (_keyBindings == null)
            {
                _keyBindings = this.Inner.KeyBinding == null ? new List<KeyBinding>()
                    : this.Inner.KeyBinding.Select(b => (KeyBinding)CreateInstance(typeof(KeyBinding), b)).ToList();
            }
        }

        /// <summary>
        /// Required for collection-initializer support; it enumerates all message extensions first,
        /// then all key bindings, as plain objects.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            InitializeMessageExtensions();
            InitializeKeyBindings();
            return _messageExtensions.Cast<object>().Concat(_keyBindings).GetEnumerator();
        }
    }
}
