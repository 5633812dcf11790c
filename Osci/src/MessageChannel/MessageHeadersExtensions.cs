using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Channels;
using System.Xml;
using System.Xml.Serialization;

namespace Osci.MessageChannel
{
    /// <summary>
    /// Provides extension methods for class <see cref="MessageHeaders" />.
    /// </summary>
    static class MessageHeadersExtensions
    {
        /// <summary>
        /// Finds all message headers matching the specified filter.
        /// </summary>
        /// <param name="headers">
        /// An object of class <see cref="MessageHeaders" />.
        /// </param>
        /// <param name="filter">
        /// A filter function.
        /// </param>
        /// <returns>
        /// A collection of indices addressing matching message headers in the <see cref="MessageHeaders" />.
        /// </returns>
        public static IEnumerable<int> FindMatchingHeaders(this MessageHeaders headers, Predicate<MessageHeaderInfo> filter)
        {
            // A null collection yields no indices instead of throwing.
            if (headers != null)
            {
                for (int i = 0; i < headers.Count; i++)
                {
                    // Iteration is deferred, so the count and the indices reflect the collection
                    // at enumeration time.
                    if (filter(headers[i]))
                        yield return i;
                }
            }
        }


        /// <summary>
        /// Gets the xml inner content of the message header.
        /// </summary>
        /// <param name="headers">
        /// An object of class <see cref="MessageHeaders" />.
        /// </param>
        /// <param name="index">
        /// Zero-based index of the message header in collection headers.
        /// </param>
        /// <remarks>
        /// Note that the returned value does not contain prefix mappings from
        /// the original message header environment.
        /// </remarks>
        public static string GetHeaderValue(this MessageHeaders headers, int index)
        {
            // A null collection returns null instead of throwing; an index out of range still
            // throws.
            if (headers == null)
                return null;

            using (XmlReader xmlReader = headers.GetReaderAtHeader(index))
            {
                // Returns only the element's content, not the header element itself.
                return xmlReader.ReadInnerXml();
            }
        }


        /// <summary>
        /// Deserializes the message header into an object of the specified type.
        /// </summary>
        /// <param name="soapHeaders">
        /// An object of class <see cref="MessageHeaders" />.
        /// </param>
        /// <param name="index">
        /// Zero-based index of the message header in collection headers.
        /// </param>
        /// <param name="xmlSerializableType">
        /// The xml serializable type.
        /// </param>
        /// <returns>
        /// An instance of the specified type.
        /// </returns>
        public static object GetHeader(this MessageHeaders soapHeaders,
            int index, Type xmlSerializableType)
        {
            // A new XmlSerializer is built on every call; with this constructor the framework
            // reuses the generated assembly per type.
            XmlSerializer serializer = new XmlSerializer(xmlSerializableType);
            using (XmlReader xmlReader = soapHeaders.GetReaderAtHeader(index))
            {
                return serializer.Deserialize(xmlReader);
            }
        }
    }
}
