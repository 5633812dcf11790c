using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Osci.Messaging.Core;
using Osci.ProxyTypes.OsciTransport;

namespace Osci.Messaging.OsciTransport
{
    /// <summary>
    /// Holds X509TokenInfo facades and keeps Inner.X509TokenInfo in the same order; having Add and
    /// GetEnumerator allows collection initializers.
    /// </summary>
    public class X509TokenContainer : FacadeType<X509TokenContainerType>, IEnumerable<X509TokenInfo>
    {
        private List<X509TokenInfo> _tokenInfo;

        /// <summary>
        /// Initializes a new instance of the <see cref="X509TokenContainer"/> class.
        /// </summary>
        public X509TokenContainer(X509TokenInfo tokenInfo)
        {
            // Null is rejected; an empty sequence passed to the other constructor still creates a
            // container that has no entries.
            AddTokenInfo(tokenInfo);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="X509TokenContainer"/> class.
        /// </summary>
        public X509TokenContainer(params X509TokenInfo[] tokenInfo)
            : this((IEnumerable<X509TokenInfo>)tokenInfo) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="X509TokenContainer"/> class.
        /// </summary>
        public X509TokenContainer(IEnumerable<X509TokenInfo> tokenInfo)
        {
            AddTokenInfo(tokenInfo);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="X509TokenContainer"/> class 
        /// (used by the MessagingTypeConverter).
        /// </summary>
        internal X509TokenContainer() { }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is validated.
        /// </summary>
        public bool IsValidationCompleted
        {
            get { return Inner.validateCompleted; }
            set { Inner.validateCompleted = value; }
        }

        /// <summary>
        /// Gets the token infos that are stored within this token container.
        /// </summary>
        public IEnumerable<X509TokenInfo> TokenInfo
        {
            get
            {
                InitializeTokenInfo();
                return _tokenInfo;
            }
        }

        /// <summary>
        /// Adds the token info to the internal list.
        /// </summary>
        public void AddTokenInfo(X509TokenInfo tokenInfo)
        {
            if (tokenInfo == null)
                throw new ArgumentNullException("tokenInfo");

            // The list is loaded from Inner first so that tokens already in the proxy are kept.
            InitializeTokenInfo();

            _tokenInfo.Add(tokenInfo);
            // The proxy array is grown by one entry per add and kept in step with the cached list.
            Inner.X509TokenInfo =
                ArrayHelper.CreateExpanded<Osci.ProxyTypes.OsciTransport.X509TokenInfo>(
                    Inner.X509TokenInfo, tokenInfo.Inner);
        }

        /// <summary>
        /// Adds a range of token infos to the internal list.
        /// </summary>
        public void AddTokenInfo(IEnumerable<X509TokenInfo> tokenInfo)
        {
            if (tokenInfo == null)
                throw new ArgumentNullException("tokenInfo");

            // A null element throws after the earlier elements have already been added.
            foreach (X509TokenInfo each in tokenInfo)
                AddTokenInfo(each);
        }

        /// <summary>
        /// Adds a range of token infos to the internal list.
        /// </summary>
        public void AddTokenInfo(params X509TokenInfo[] tokenInfo)
        {
            AddTokenInfo((IEnumerable<X509TokenInfo>)tokenInfo);
        }

        /// <summary>
        /// Adds the token info to the internal list.
        /// </summary>
        public void Add(X509TokenInfo tokenInfo)
        {
            AddTokenInfo(tokenInfo);
        }

        private void InitializeTokenInfo()
        {
            if (_tokenInfo == null)
            {
                // Proxy entries are wrapped using CreateInstance and the wrappers are cached for
                // later reads.
                _tokenInfo = Inner.X509TokenInfo == null
                    ? new List<X509TokenInfo>()
                    : Inner.X509TokenInfo.Select(i => (X509TokenInfo)CreateInstance(typeof(X509TokenInfo), i)).ToList();
            }
        }

        public IEnumerator<X509TokenInfo> GetEnumerator()
        {
            InitializeTokenInfo();

            return _tokenInfo.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
