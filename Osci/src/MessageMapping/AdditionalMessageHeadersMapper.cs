using System.ServiceModel.Channels;


namespace Osci.MessageMapping
{
    /// <summary>
    /// Maps a collection of plain <see cref="MessageHeader" />s. 
    /// </summary>
    class AdditionalMessageHeadersMapper
    {
        /// <summary>
        /// Creates a new <see cref="AdditionalMessageHeadersMapper" />.
        /// </summary>
        /// <param name="header">
        /// A <see cref="HeaderHandle" /> for accessing the <see cref="MessageHeader" />s collection.
        /// </param>
        public AdditionalMessageHeadersMapper(HeaderHandle header)
        {
            _header = header;
        }


        /// <summary>
        /// Sets the header in the request.
        /// </summary>
        public void MapRequest(MessageHeaders targetHeaders)
        {
            var headers = (MessageHeaders)_header.GetValue();

            if (headers != null)
            {
                // The same header objects are added to the request, not copies.
                foreach (MessageHeader header in headers)
                {
                    targetHeaders.Add(header);
                }
            }
        }


        /// <summary>
        /// Gets the headers in the response.
        /// </summary>
        public void MapResponse(MessageHeaders sourceHeaders)
        {
            var headers = (MessageHeaders)_header.GetValue();

            if (headers != null)
            {
                // The caller's collection is replaced, not merged, so the headers from the
                // previous response do not remain.
                headers.Clear();
                headers.CopyHeadersFrom(sourceHeaders);
            }
        }


        readonly HeaderHandle _header;
    }
}
