/*
 * Wraps a WS-Trust RequestSecurityTokenResponseCollection: extra XML attributes plus a list of
 * RequestSecurityTokenResponse facades. Responses are held twice: as facades in _rstrCollection
 * for enumeration, and as their proxies in Inner.RequestSecurityTokenResponse for serialization.
 * Each add updates both. The facade list is built lazily on the first add or enumeration, wrapping
 * any proxies already in Inner through FacadeType.CreateInstance, so a collection loaded from XML
 * enumerates its existing entries. Add overloads let collection initializers mix attributes and
 * responses.
 */
namespace Osci.Messaging.WsTrust
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using Osci.Messaging.Core;
    using WsTrustProxy = Osci.ProxyTypes.WsTrust;

    public class RequestSecurityTokenResponseCollection : 
        FacadeType<WsTrustProxy.RequestSecurityTokenResponseCollectionType>,
        IEnumerable<RequestSecurityTokenResponse>
    {
        /// <summary>
        /// Null until first needed; after that, AddRequestSecurityTokenResponse keeps it in the
        /// same order as the proxy array.
        /// </summary>
        private List<RequestSecurityTokenResponse> _rstrCollection;

        public IEnumerable<XmlAttribute> Attributes
        {
            // A null proxy array reads as empty.
            get { return (IEnumerable<XmlAttribute>)Inner.AnyAttr ?? Enumerable.Empty<XmlAttribute>(); }
        }

        /// <exception cref="ArgumentNullException"><paramref name="attribute"/> is <c>null</c>.</exception>
        public void AddAttribute(XmlAttribute attribute)
        {
            if (attribute == null)
            {
                throw new ArgumentNullException("attribute");
            }

            // The proxy field is replaced by the array CreateExpanded returns.
            Inner.AnyAttr = ArrayHelper.CreateExpanded(Inner.AnyAttr, attribute);
        }

        /// <exception cref="ArgumentNullException"><paramref name="attributes"/> is <c>null</c>.</exception>
        public void AddAttributes(IEnumerable<XmlAttribute> attributes)
        {
            if (attributes == null)
            {
                throw new ArgumentNullException("attributes");
            }

            foreach (var attribute in attributes)
            {
                AddAttribute(attribute);
            }
        }

        public void AddAttributes(params XmlAttribute[] attributes)
        {
            AddAttributes((IEnumerable<XmlAttribute>)attributes);
        }

        /// <summary>
        /// Ensures that the Add method used by element initializers is an attribute Add rather
        /// than an element Add method.
        /// </summary>
        public void Add(XmlAttribute attribute)
        {
            AddAttribute(attribute);
        }

        /// <exception cref="ArgumentNullException"><paramref name="rstr"/> is <c>null</c>.</exception>
        public void AddRequestSecurityTokenResponse(RequestSecurityTokenResponse rstr)
        {
            if (rstr == null)
            {
                throw new ArgumentNullException("rstr");
            }

            // Must run before Inner is updated. If the list were built afterwards, it would
            // already wrap the new proxy, and the Add below would list it twice. Example: with two
            // proxies in Inner, the list gets two wrappers, then the third response, matching
            // Inner's three.
            InitializeRstrCollection();

            _rstrCollection.Add(rstr);
            // The proxy array receives rstr.Inner after the facade list has rstr, keeping both in
            // the same order.
            Inner.RequestSecurityTokenResponse = 
                ArrayHelper.CreateExpanded(Inner.RequestSecurityTokenResponse, rstr.Inner);
            
        }

        /// <exception cref="ArgumentNullException"><paramref name="rstrs"/> is <c>null</c>.</exception>
        public void AddRequestSecurityTokenResponses(IEnumerable<RequestSecurityTokenResponse> rstrs)
        {
            if (rstrs == null)
            {
                throw new ArgumentNullException("rstrs");
            }

            // A null response partway through throws after the earlier ones have been added.
            foreach (var rstr in rstrs)
            {
                AddRequestSecurityTokenResponse(rstr);
            }
        }

        public void AddRequestSecurityTokenResponses(params RequestSecurityTokenResponse[] rstrs)
        {
            AddRequestSecurityTokenResponses((IEnumerable<RequestSecurityTokenResponse>)rstrs);
        }

        /// <summary>
        /// Ensures that the Add method used by element initializers will be an element Add rather
        /// than an attribute Add method.
        /// </summary>
        public void Add(RequestSecurityTokenResponse rstr)
        {
            AddRequestSecurityTokenResponse(rstr);
        }

        private void InitializeRstrCollection()
        {
            if (_rstrCollection == null)
            {
                // Example: two proxies in Inner and no adds yet give a list of two new facades;
                // later enumerations return those same objects because the list is kept.
                _rstrCollection =
                    Inner.RequestSecurityTokenResponse == null ?
                        new List<RequestSecurityTokenResponse>() :
                        Inner.RequestSecurityTokenResponse.Select(
                            r => (RequestSecurityTokenResponse)FacadeType.CreateInstance(typeof(RequestSecurityTokenResponse), r)).ToList();
            }
        }

        #region IEnumerable

        public IEnumerator<RequestSecurityTokenResponse> GetEnumerator()
        {
            InitializeRstrCollection();
            // This is the list's own enumerator, so adding a response while enumerating makes the
            // next MoveNext throw InvalidOperationException.
            return _rstrCollection.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
