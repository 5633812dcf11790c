namespace Osci.Messaging.OsciTransport
{
    using System;
    using System.ServiceModel;
    using Osci.Messaging.Core;
    using Osci.Messaging.WsAddressing;
    using OsciTransportProxy = Osci.ProxyTypes.OsciTransport;

    /// <summary>
    /// Facade over the generated fetched-notification demand type; the reply address is kept both
    /// as a WCF EndpointAddress and as its converted proxy form.
    /// </summary>
    public class FetchedNotificationDemand : FacadeType<OsciTransportProxy.FetchedNotificationDemandType>
    {
        private EndpointAddress _replyTo;

        public FetchedNotificationDemand(EndpointAddress replyTo)
        {
            if (replyTo == null)
            {
                // A demand built through the public constructor always carries a reply address.
                throw new ArgumentNullException("replyTo");
            }

            ReplyTo = replyTo;
        }

        /// <summary>
        /// Leaves ReplyTo null; used when the facade is created around an existing proxy instance.
        /// </summary>
        internal FetchedNotificationDemand()
        {
        }

        public EndpointAddress ReplyTo
        {
            get
            {
                return _replyTo;
            }

            private set
            {
                _replyTo = value;
                // Inner is kept in step with the cached address, so the serialized proxy always
                // matches what ReplyTo returns.
                Inner.ReplyTo = 
                    value == null ? 
                        null : 
                        EndpointAddressConverter.ToEndpointReferenceType(value);
            }
        }
    }
}
