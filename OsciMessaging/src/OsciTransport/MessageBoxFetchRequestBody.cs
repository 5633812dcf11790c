using System.Xml;
using System.Xml.Serialization;
using Osci.Messaging.Core;
using Osci.ProxyTypes.OsciTransport;
using Osci.ProxyTypes.WsAddressing;

namespace Osci.Messaging.OsciTransport
{
    /// <summary>
    /// Describes the MsgBoxFetchRequest element
    /// </summary>
    [XmlRoot(ElementName = "MsgBoxFetchRequest", Namespace = "http://www.osci.eu/ws/2008/05/transport")]
    public class MessageBoxFetchRequestBody
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MessageBoxFetchRequestBody"/> class.
        /// </summary>
        public MessageBoxFetchRequestBody()
        {
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="MessageBoxFetchRequestBody"/> class.
		/// </summary>
		/// <param name="messageSelector">The message selector.</param>
		public MessageBoxFetchRequestBody(MessageSelector messageSelector)
		{
			// A null selector leaves MsgSelector null, so XmlSerializer omits the selector element
			// and the request carries no criteria.
			if (messageSelector != null)
				this.MsgSelector = messageSelector.Inner;
		}

        /// <summary>
        /// The message with that gies message ID shall be fetched from the message box.
        /// </summary>
        [XmlElement(Order = 0)]
        public MsgSelector MsgSelector { get; set; }
    }
}
