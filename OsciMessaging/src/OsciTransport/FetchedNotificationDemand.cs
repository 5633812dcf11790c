namespace Osci.Messaging.OsciTransport
{
    using System;
    using System.ServiceModel;
    using Osci.Messaging.Core;
    using Osci.Messaging.WsAddressing;
    using OsciTransportProxy = Osci.ProxyTypes.OsciTransport;

    /// <summary>
    /// Facade over the generated fetched-notification demand type; the reply address is kept in
    /// its converted proxy form and read back from it.
    /// </summary>
    public class FetchedNotificationDemand : FacadeType<OsciTransportProxy.FetchedNotificationDemandType>
    {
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
                return EndpointAddressConverter.FromEndpointReferenceType(Inner.ReplyTo);
            }

            private set
            {
                // ReplyTo reads Inner, so the serialized proxy always matches what it returns.
                Inner.ReplyTo = 
                    value == null ? 
                        null : 
                        EndpointAddressConverter.ToEndpointReferenceType(value);
            }
        }
    }
}
