using System;
using System.Collections.Generic;
using System.Linq;
using Osci.MessageChannel;
using System.ServiceModel.Channels;
using Osci.Messaging.Core;

namespace Osci.MessageMapping
{
    class OsciMessageHeaderMapper
    {
        /// <summary>
        /// Creates a new <see cref="OsciMessageHeaderMapper" />.
        /// </summary>
        /// <param name="header">
        /// A handle for the header.
        /// </param>
        /// <param name="isCollection">
        /// If true, the mapper maps an array of message headers with the name of the <paramref name="header" />; 
        /// otherwise it maps a single message header.
        /// </param>
        public OsciMessageHeaderMapper(HeaderHandle header, bool isCollection)
        {
            _header = header;
            _isCollection = isCollection;
        }


        /// <summary>
        /// Gets the mapped message headers's local name.
        /// </summary>
        public string HeaderName { get { return _header.Name; } }


        /// <summary>
        /// Gets the mapped message headers's namespace.
        /// </summary>
        public string HeaderNamespace { get { return _header.Namespace; } }


        /// <summary>
        /// Sets the header in the request.
        /// </summary>
        public void MapRequest(MessageHeaders soapHeaders)
        {
            var headerValue = _header.GetValue();
            // For a collection mapper, the value must be IEnumerable, otherwise the cast throws;
            // null entries are skipped.
            if (_isCollection)
            {
                // A null collection value throws in the foreach.
                MapMultipleRequestHeaders((System.Collections.IEnumerable)headerValue, soapHeaders);
            }
            else
            {
                MapSingleRequestHeader(headerValue, soapHeaders);
            }
        }


        private void MapMultipleRequestHeaders(System.Collections.IEnumerable headerValues, MessageHeaders targetHeaders)
        {
            foreach (var headerValue in headerValues)
            {
                if (headerValue != null)
                {
                    MapSingleRequestHeader(headerValue, targetHeaders);
                }
            }
        }


        private void MapSingleRequestHeader(object sourceValue, MessageHeaders targetHeaders)
        {
            if (sourceValue != null)
            {
                // Converted to the proxy type first so XmlSerializer sees the type it was
                // generated for.
                var headerValue = MessagingTypeConverter.ConvertToProxyType(sourceValue);
                targetHeaders.Add(new CustomMessageHeader(this.HeaderName,
                    this.HeaderNamespace, headerValue));
            }
        }
        

        /// <summary>
        /// Gets the header from the response.
        /// </summary>
        /// <returns>
        /// True if a header has been found.
        /// </returns>
        public bool MapResponse(MessageHeaders soapHeaders)
        {
            if (_isCollection)
            {
                return MapMultipleResponseHeaders(soapHeaders);
            }
            else
            {
                return MapSingleResponseHeader(soapHeaders);
            }
        }


        /// <summary>
        /// Only the first matching header is read; later ones with the same name are ignored.
        /// </summary>
        private bool MapSingleResponseHeader(MessageHeaders soapHeaders)
        {
            int index = FindHeader(soapHeaders);

            // If no header matches, the handle keeps its previous value.
            if (index < 0)
            {
                return false;
            }

            object headerValue = soapHeaders.GetHeader(index, MessagingTypeConverter.GetProxyType(_header.ValueType));
            _header.SetValue(MessagingTypeConverter.ConvertToFacadeType(headerValue));

            return true;
        }


        private int FindHeader(MessageHeaders soapHeaders)
        {
            for (int i = 0; i < soapHeaders.Count; i++)
            {
                var header = soapHeaders[i];
                if (header.Name == this.HeaderName && header.Namespace == this.HeaderNamespace)
                {
                    return i;
                }
            }
            return -1;
        }


        private bool MapMultipleResponseHeaders(MessageHeaders soapHeaders)
        {
            // The handle's value must already be a non-null IList; items are appended, so earlier
            // contents are kept.
            System.Collections.IList list = (System.Collections.IList)_header.GetValue();
            for (int i = 0; i < soapHeaders.Count; i++)
            {
                var header = soapHeaders[i];
                if (header.Name == _header.Name && header.Namespace == _header.Namespace)
                {
                    // The handle holds a list, so the proxy type is that of the list's items.
                    object headerValue = soapHeaders.GetHeader(i, MessagingTypeConverter.GetProxyType(_header.ValueType.GetGenericArguments()[0]));
                    // As in the single case, the value is converted to its facade type.
                    list.Add(MessagingTypeConverter.ConvertToFacadeType(headerValue));
                }
            }
            // Always true, even when no matching header was found.
            return true;
        }


        readonly HeaderHandle _header;
        readonly bool _isCollection;
    }
}
