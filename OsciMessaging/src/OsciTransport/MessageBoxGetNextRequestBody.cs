using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Osci.ProxyTypes.WsAddressing;

namespace Osci.Messaging.OsciTransport
{
     /// <summary>
    /// Describes the MsgBoxGetNextRequest element
    /// </summary>
    [XmlRoot(ElementName = "MsgBoxGetNextRequest", Namespace = "http://www.osci.eu/ws/2008/05/transport")]
    public class MessageBoxGetNextRequestBody
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MessageBoxGetNextRequestBody"/> class.
        /// </summary>
        public MessageBoxGetNextRequestBody()
        {   
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageBoxGetNextRequestBody"/> class.
        /// </summary>
        public MessageBoxGetNextRequestBody(string messageBoxRequestId, IEnumerable<UniqueId> lastMessagesReceived)
        {
            // The ID is copied as given; a null ID leaves the MsgBoxRequestID attribute out of the
            // serialized XML.
            this.MessageBoxRequestId = messageBoxRequestId;
            // A null sequence leaves LastMessagesReceived null and no LastMsgReceived element is
            // written; an empty sequence produces the same XML.
            if (lastMessagesReceived != null)
            {
                // The sequence is enumerated once here and materialized, so later changes to the
                // source do not reach the request. Order and duplicates are kept.
                this.LastMessagesReceived = lastMessagesReceived.Select(i => new AttributedURIType { Value = i.ToString() }).ToArray();
            }
        }

        /// <summary>
        /// The request ID identifying the message box instance to query for the next message.
        /// </summary>
        [XmlAttribute(AttributeName = "MsgBoxRequestID", DataType = "anyURI")]
        public string MessageBoxRequestId { get; set; }

        /// <summary>
        /// IDs of messages which where received by the recipient. Recipient have
        /// to fetch all messages associated to this IDs.
        /// </summary>
        [XmlElement("LastMsgReceived")]
        public AttributedURIType[] LastMessagesReceived { get; set; }
    }
}
