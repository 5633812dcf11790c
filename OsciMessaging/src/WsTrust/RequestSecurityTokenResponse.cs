/*
 * Wraps a WS-Trust RequestSecurityTokenResponse and exposes its Context plus open lists of extra
 * XML attributes and child elements. Each add assigns back the array returned by
 * ArrayHelper.CreateExpanded into the proxy's AnyAttr or Any field, so Inner holds the only copy
 * and reads see it directly. Only the non-generic IEnumerable is implemented, which is what
 * collection-initializer syntax needs. The two Add overloads let one initializer list mix
 * attributes and elements.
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

    public class RequestSecurityTokenResponse : FacadeType<WsTrustProxy.RequestSecurityTokenResponseType>, IEnumerable
    {
        public string Context
        {
            get { return Inner.Context; }
            set { Inner.Context = value; }
        }

        public IEnumerable<XmlAttribute> Attributes
        {
            // A proxy array that is still null reads as an empty sequence, so callers never
            // receive null.
            get { return (IEnumerable<XmlAttribute>)Inner.AnyAttr ?? Enumerable.Empty<XmlAttribute>(); }
        }

        /// <exception cref="ArgumentNullException"><paramref name="attribute"/> is <c>null</c>.</exception>
        public void AddAttribute(XmlAttribute attribute)
        {
            if (attribute == null)
            {
                throw new ArgumentNullException("attribute");
            }

            // The proxy field is replaced by the array CreateExpanded returns, not changed in
            // place.
            Inner.AnyAttr = ArrayHelper.CreateExpanded(Inner.AnyAttr, attribute);
        }

        /// <exception cref="ArgumentNullException"><paramref name="attributes"/> is <c>null</c>.</exception>
        public void AddAttributes(IEnumerable<XmlAttribute> attributes)
        {
            if (attributes == null)
            {
                throw new ArgumentNullException("attributes");
            }

            // A null item partway through throws from AddAttribute after the earlier items have
            // already been added.
            foreach (var attribute in attributes)
            {
                AddAttribute(attribute);
            }
        }

        public void AddAttributes(params XmlAttribute[] attributes)
        {
            // The cast sends the params array to the IEnumerable overload instead of back to this
            // method; a null array then throws ArgumentNullException there.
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

        public IEnumerable<XmlElement> Elements
        {
            // Same null-to-empty rule as Attributes.
            get { return (IEnumerable<XmlElement>)Inner.Any ?? Enumerable.Empty<XmlElement>(); }
        }

        /// <exception cref="ArgumentNullException"><paramref name="element"/> is <c>null</c>.</exception>
        public void AddElement(XmlElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            Inner.Any = ArrayHelper.CreateExpanded(Inner.Any, element);
        }

        /// <exception cref="ArgumentNullException"><paramref name="elements"/> is <c>null</c>.</exception>
        public void AddElements(IEnumerable<XmlElement> elements)
        {
            if (elements == null)
            {
                throw new ArgumentNullException("elements");
            }

            // As with attributes, a null element partway through leaves the earlier ones added.
            foreach (var element in elements)
            {
                AddElement(element);
            }
        }

        public void AddElements(params XmlElement[] elements)
        {
            // The cast avoids calling this method again and routes to the IEnumerable overload.
            AddElements((IEnumerable<XmlElement>)elements);
        }

        /// <summary>
        /// Ensures that the Add method used by element initializers will be an element Add rather
        /// than an attribute Add method.
        /// </summary>
        public void Add(XmlElement element)
        {
            AddElement(element);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // Yields elements first and then attributes, both as plain objects.
            var attributesAndElements = Elements.Cast<object>().Concat(Attributes);
            return attributesAndElements.GetEnumerator();
        }
    }
}
