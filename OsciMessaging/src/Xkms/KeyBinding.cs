/*
 * Wraps an XKMS key-binding proxy object (Inner) behind a simpler API. Every property reads from
 * Inner and writes through to Inner. Wrapper objects built from Inner's fields are cached in
 * private fields on first read. Key usages are kept as a list, and SetKeyUsage rewrites Inner's
 * array from that list after every change. Status, validity interval, application usages and
 * KeyInfo are cached wrappers whose setters replace the cache and Inner's field together.
 */
namespace Osci.Messaging.Xkms
{
    using System.Collections.Generic;
    using System.Linq;
    using Osci.ProxyTypes.Xkms;
    using System.Security.Cryptography.Xml;
    using Osci.Messaging.Core;
    public class KeyBinding : FacadeType<KeyBindingType>
    {
        /// <summary>
        /// Cached KeyInfo parsed from Inner's XML; stays null until first read, or for as long as
        /// Inner has no KeyInfo.
        /// </summary>
        private KeyInfo _keyInfo;
        /// <summary>
        /// Working copy of Inner.KeyUsage. Once built it is the source of truth, and Inner's array
        /// is regenerated from it on each change.
        /// </summary>
        private List<KeyUsageEnum> _keyUsages;
        private List<KeyApplicationUsage> _applicationUsages;
        private ValidityInterval _validityInterval;
        private KeyBindingStatus _status;
        public string Id
        {
            get { return this.Inner.Id; }
            set { this.Inner.Id = value; }
        }
        /// <summary>
        /// While Inner.Status is null the cache stays null, so the getter checks Inner again on
        /// every read.
        /// </summary>
        public KeyBindingStatus Status
        {
            get
            {
                if (_status == null)
                {
                    _status = this.Inner.Status == null ? null : (KeyBindingStatus)CreateInstance(typeof(KeyBindingStatus), this.Inner.Status);
                }
                return _status;
            }
            set
            {
                _status = value;
                this.Inner.Status = value == null ? null : value.Inner;
            }
        }
        /// <summary>
        /// Each usage flag is a membership test on the cached list, which is built from Inner on
        /// first use.
        /// </summary>
        public bool UseForEncryption
        {
            get
            {
                InitializeKeyUsages();
                return _keyUsages.Contains(KeyUsageEnum.Encryption);
            }
            set
            {
                SetKeyUsage(KeyUsageEnum.Encryption, value);
            }
        }
        public bool UseForSignature
        {
            get
            {
                InitializeKeyUsages();
                return _keyUsages.Contains(KeyUsageEnum.Signature);
            }
            set
            {
                SetKeyUsage(KeyUsageEnum.Signature, value);
            }
        }
        public bool UseForExchange
        {
            get
            {
                InitializeKeyUsages();
                return _keyUsages.Contains(KeyUsageEnum.Exchange);
            }
            set
            {
                SetKeyUsage(KeyUsageEnum.Exchange, value);
            }
        }
        /// <summary>
        /// A null Inner.UseKeyWith reads as an empty sequence. Setting null clears both the cache
        /// and Inner, and the next read rebuilds an empty list.
        /// </summary>
        public IEnumerable<KeyApplicationUsage> UseWithApplication
        {
            get 
            {
                if (_applicationUsages == null)
                {
                    _applicationUsages = this.Inner.UseKeyWith == null ? new List<KeyApplicationUsage>()
                        : this.Inner.UseKeyWith.Select(u => (KeyApplicationUsage)CreateInstance(typeof(KeyApplicationUsage), u)).ToList();
                }
                return _applicationUsages;
            }
            set 
            {
                if (value == null)
                {
                    _applicationUsages = null;
                    this.Inner.UseKeyWith = null;
                }
                else
                {
                    // Copies the input, so later changes to the caller's collection do not reach
                    // the cache; Inner receives the proxy objects of the same items.
                    _applicationUsages = new List<KeyApplicationUsage>(value);
                    this.Inner.UseKeyWith = value.Select(u => u.Inner).ToArray();
                }
            }
        }
        public ValidityInterval ValidityInterval
        {
            get
            {
                if (_validityInterval == null)
                {
                    _validityInterval = Inner.ValidityInterval == null ? null : (ValidityInterval)CreateInstance(typeof(ValidityInterval), Inner.ValidityInterval);
                }
                return _validityInterval;
            }
            set
            {
                _validityInterval = value;
                this.Inner.ValidityInterval = value == null ? null : value.Inner;
            }
        }
        public KeyInfo KeyInfo
        {
            get
            {
                // Parses Inner's XML element into a KeyInfo only once; later reads return that
                // same object.
                if (_keyInfo == null && this.Inner.KeyInfo != null)
                {
                    _keyInfo = new KeyInfo();
                    _keyInfo.LoadXml(this.Inner.KeyInfo);
                }
                return _keyInfo;
            }
            set
            {
                _keyInfo = value;
                // The XML is taken at assignment, so changes made afterwards to the KeyInfo object
                // reach Inner only if it is assigned again.
                this.Inner.KeyInfo = value == null ? null : value.GetXml();
            }
        }
        private void InitializeKeyUsages()
        {
            if (_keyUsages == null)
            {
                _keyUsages = this.Inner.KeyUsage == null ? new List<KeyUsageEnum>() : this.Inner.KeyUsage.ToList();
            }
        }
        /// <summary>
        /// Adds or removes one usage, ignoring duplicates, then writes the whole list back; an
        /// empty list is stored as null rather than as an empty array. Example: with usages
        /// [Signature], setting UseForSignature = false leaves an empty list, so Inner.KeyUsage
        /// becomes null and UseForSignature then reads false.
        /// </summary>
        private void SetKeyUsage(KeyUsageEnum usageType, bool allowUsage)
        {
            InitializeKeyUsages();
            if (allowUsage)
            {
                if (!_keyUsages.Contains(usageType))
                {
                    _keyUsages.Add(usageType);
                }
            }
            else
            {
                _keyUsages.Remove(usageType);
            }
            this.Inner.KeyUsage = _keyUsages.Count == 0 ? null : _keyUsages.ToArray();
        }
    }
}
