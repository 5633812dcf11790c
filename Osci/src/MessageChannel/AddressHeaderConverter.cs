using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Channels;
using System.ServiceModel;

namespace Osci.MessageChannel
{
    /// <summary>
    /// Copies message headers into address headers so they can be attached to an endpoint address.
    /// </summary>
    static class AddressHeaderConverter
    {
        /// <summary>
        /// Creates a collection of <see cref="AddressHeader" />s from the 
        /// collection of <see cref="MessageHeaderInfo" />s.
        /// </summary>
        /// <param name="headers">
        /// A collection of <see cref="MessageHeaderInfo" />s.
        /// </param>
        /// <returns>
        /// A collection of <see cref="AddressHeader" />s.
        /// </returns>
        public static IEnumerable<AddressHeader> ToAddressHeaders(MessageHeaders headers)
        {
            // Keeps every header.
            return ToAddressHeaders(headers, (h) => true);
        }


        /// <summary>
        /// Creates a collection of <see cref="AddressHeader" />s from the 
        /// collection of <see cref="MessageHeaderInfo" />s.
        /// </summary>
        /// <param name="headers">
        /// A collection of <see cref="MessageHeaderInfo" />s.
        /// </param>
        /// <param name="filter">
        /// A function to filter the collection of <see cref="MessageHeaderInfo" />.
        /// </param>
        /// <returns>
        /// A collection of <see cref="AddressHeader" />s.
        /// </returns>
        public static IEnumerable<AddressHeader> ToAddressHeaders(MessageHeaders headers, Predicate<MessageHeaderInfo> filter)
        {
            // Lazy: the headers are read only when the result is enumerated, so the source must
            // not change or be closed before that.
            return headers.FindMatchingHeaders(filter)
                .Select((index) => CreateAddressHeader(headers, index));
        }


        private static AddressHeader CreateAddressHeader(MessageHeaders headers, int index)
        {
            var header = headers[index];
            // The value is the header's inner XML as a string, so prefix mappings from the
            // original envelope are not carried over.
            return AddressHeader.CreateAddressHeader(header.Name, header.Namespace,
                headers.GetHeaderValue(index));
        }
    }
}
