using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Osci.ProxyTypes.WsAddressing;

namespace Osci.Messaging.OsciTransport
{
    /// <summary>
    /// Describes the MsgBoxCloseRequest element
    /// </summary>
    [XmlRoot(ElementName = "MsgBoxCloseRequest", Namespace = "http://www.osci.eu/ws/2008/05/transport")]
    public class MessageBoxCloseRequestBody
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MessageBoxCloseRequestBody"/> class.
        /// </summary>
        public MessageBoxCloseRequestBody()
        {   
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageBoxCloseRequestBody"/> class.
        /// </summary>
        public MessageBoxCloseRequestBody(string messageBoxRequestId, IEnumerable<UniqueId> lastMessagesReceived)
        {
            // The ID is copied as given; a null ID leaves the MsgBoxRequestID attribute out of the
            // serialized XML.
            this.MessageBoxRequestId = messageBoxRequestId;
            // A null sequence leaves LastMessagesReceived null, so no LastMsgReceived element is
            // written; an empty sequence gives an empty array with the same XML result.
            if (lastMessagesReceived != null)
            {
                // Each UniqueId becomes one LastMsgReceived element holding its string form, in
                // the order given, and duplicates are kept.
                this.LastMessagesReceived = lastMessagesReceived.Select(i => new AttributedURIType { Value = i.ToString() }).ToArray();
            }
        }

        /// <summary>
        /// The request ID to identifying the message box instance to close.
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
