using System.Xml;
using System.Xml.Serialization;
using Osci.ProxyTypes.WsAddressing;
using Osci.Messaging.Core;
using Osci.ProxyTypes.OsciTransport;

namespace Osci.Messaging.OsciTransport
{
    /// <summary>
    /// Describes the MsgBoxStatusListRequest element
    /// </summary>
    [XmlRoot(ElementName = "MsgBoxStatusListRequest", Namespace = "http://www.osci.eu/ws/2008/05/transport")]
    public class MessageBoxStatusListRequestBody
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MessageBoxStatusListRequestBody"/> class.
        /// </summary>
        public MessageBoxStatusListRequestBody()
        {   
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageBoxStatusListRequestBody"/> class.
        /// </summary>
        public MessageBoxStatusListRequestBody(int? maxListItems, MessageSelector messageSelector)
        {
            // XmlSerializer writes maxListItems only when MaxListItemsSpecified is true, so both
            // must be set together. Setting only MaxListItems, for example to 50, would leave the
            // attribute out and the service would not see the limit.
            if (maxListItems.HasValue)
            {
                this.MaxListItems = maxListItems.Value;
                this.MaxListItemsSpecified = true;
            }
			// A null selector leaves MsgSelector null, so the selector element is omitted from the
			// status list request.
			if (messageSelector != null)
				this.MsgSelector = messageSelector.Inner;
        }

        /// <summary>
        /// Defines the maximum number of messages returned in response to this request.
        /// </summary>
        [XmlAttribute(AttributeName = "maxListItems")]
        public int MaxListItems { get; set; }

        /// <summary>
        /// Specifies whether the <see cref="MaxListItems"/> property is assigned.
        /// This is apecific for XmlSerializer to specify optional XML attributes.
        /// </summary>
        [XmlIgnore]
        public bool MaxListItemsSpecified { get; set; }

        /// <summary>
        /// The set of criteria that a submitted message has to match and that allows message filtering.
        /// </summary>
        [XmlElement(Order = 0)]
        public MsgSelector MsgSelector { get; set; }
    }
}
