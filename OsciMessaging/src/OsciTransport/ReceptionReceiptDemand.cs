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
    /// Asks that a reception receipt be sent to ReplyTo, with optional qualified timestamp and echo
    /// of the request.
    /// </summary>
    public class ReceptionReceiptDemand : FacadeType<ReceptionReceiptDemandType>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReceptionReceiptDemand"/> class.
        /// </summary>
        /// <param name="replyTo">The address the reception receipt should be sent to.</param>
        public ReceptionReceiptDemand(EndpointAddress replyTo)
            : this(replyTo, false, false) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReceptionReceiptDemand"/> class.
        /// </summary>
        /// <param name="replyTo">The address the reception receipt should be sent to.</param>
        /// <param name="requireQualifiedTimestamp">if set to <c>true</c> [require qualified timestamp].</param>
        /// <param name="requireEchoRequest">if set to <c>true</c> [require echo request].</param>
        public ReceptionReceiptDemand(EndpointAddress replyTo, bool requireQualifiedTimestamp, bool requireEchoRequest)
        {
            if (replyTo == null)
                throw new ArgumentNullException("replyTo");

            ReplyTo = replyTo;
            RequireQualifiedTimestamp = requireQualifiedTimestamp;
            RequireEchoRequest = requireEchoRequest;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReceptionReceiptDemand"/> class 
        /// (used by the MessagingTypeConverter).
        /// </summary>
        internal ReceptionReceiptDemand() { }

        /// <summary>
        /// Gets the address the reception receipt should be sent to.
        /// </summary>
        public EndpointAddress ReplyTo
        {
            // Read from Inner, so an instance built by the converter from a proxy returns the
            // address that Inner.ReplyTo holds.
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
            // Both flags are read from and written to Inner directly, so no cache can go out of
            // step.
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
