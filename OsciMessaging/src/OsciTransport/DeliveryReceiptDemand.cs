using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using Osci.Messaging.Core;
using Osci.Messaging.WsAddressing;
using Osci.ProxyTypes.OsciTransport;

namespace Osci.Messaging.OsciTransport
{
    /// <summary>
    /// Asks for a delivery receipt; if no ReplyTo is given, it goes to the WS-Addressing anonymous
    /// endpoint, meaning the reply comes back on the same connection.
    /// </summary>
    public class DeliveryReceiptDemand : FacadeType<DeliveryReceiptDemandType>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeliveryReceiptDemand"/> class.
        /// The delivery receipt is sent to the anonymous endpoint (the the client waits from an answer).
        /// </summary>
        public DeliveryReceiptDemand()
            : this(false, false) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeliveryReceiptDemand"/> class.
        /// </summary>
        /// <param name="replyTo">The address the delivery receipt should be sent to.</param>
        public DeliveryReceiptDemand(EndpointAddress replyTo)
            : this(replyTo, false, false) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeliveryReceiptDemand"/> class.
        /// </summary>
        /// <param name="requireQualifiedTimestamp">if set to <c>true</c> [require qualified timestamp].</param>
        /// <param name="requireEchoRequest">if set to <c>true</c> [require echo request].</param>
        public DeliveryReceiptDemand(bool requireQualifiedTimestamp, bool requireEchoRequest)
            : this(new EndpointAddress(EndpointAddress.AnonymousUri, new AddressHeader[0]),
            requireQualifiedTimestamp, requireEchoRequest) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeliveryReceiptDemand"/> class.
        /// </summary>
        /// <param name="replyTo">The address the delivery receipt should be sent to.</param>
        /// <param name="requireQualifiedTimestamp">if set to <c>true</c> [require qualified timestamp].</param>
        /// <param name="requireEchoRequest">if set to <c>true</c> [require echo request].</param>
        public DeliveryReceiptDemand(EndpointAddress replyTo, bool requireQualifiedTimestamp, bool requireEchoRequest)
        {
            if (replyTo == null)
                throw new ArgumentNullException("replyTo");

            ReplyTo = replyTo;
            RequireQualifiedTimestamp = requireQualifiedTimestamp;
            RequireEchoRequest = requireEchoRequest;
        }

        /// <summary>
        /// Gets the address the delivery receipt should be sent to.
        /// </summary>
        public EndpointAddress ReplyTo
        {
            // Read from Inner, so an instance built from a proxy returns the address it carries.
            get { return EndpointAddressConverter.FromEndpointReferenceType(Inner.ReplyTo); }
            private set
            {
                Inner.ReplyTo = value == null
                                    ? null
                                    : EndpointAddressConverter.ToEndpointReferenceType(value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether a qualified time stamp is required.
        /// </summary>
        public bool RequireQualifiedTimestamp
        {
            // The flags are read and written straight through to Inner.
            get { return Inner.qualTSPForReceipt; }
            set { Inner.qualTSPForReceipt = value; }
        }

        /// <summary>
        /// Gets a value indicating whether an echo request is required.
        /// </summary>
        /// <value><c>true</c> if [require echo request]; otherwise, <c>false</c>.</value>
        public bool RequireEchoRequest
        {
            get { return Inner.echoRequest; }
            set { Inner.echoRequest = value; }
        }
    }
}
