/*
 * Wraps the generated message-timestamps proxy so that each timestamp appears as a nullable
 * DateTime. Each value is paired with the proxy's matching Specified flag through the base class's
 * nullable helpers. The facade keeps no copy of its own: every read and write goes straight
 * through Inner. ObsoleteAfter and Reception can be set here, while Delivery and InitialFetch can
 * only be read.
 */
namespace Osci.Messaging.OsciTransport
{
    using System;
    using Osci.Messaging.Core;
    using OsciTransportProxy = Osci.ProxyTypes.OsciTransport;

    public class MessageTimestamps : FacadeType<OsciTransportProxy.MsgTimeStampsType>
    {
        public MessageTimestamps()
        {
        }

        /// <summary>
        /// Goes through the property setter, so the Specified flag is set along with the value, as
        /// the other writers do.
        /// </summary>
        public MessageTimestamps(DateTime? obsoleteAfter)
        {
            ObsoleteAfter = obsoleteAfter;
        }

        /// <summary>
        /// Both accessors use the same pair of proxy members, ObsoleteAfter and
        /// ObsoleteAfterSpecified, so a value read back matches the last one written.
        /// </summary>
        public DateTime? ObsoleteAfter
        {
            get
            {
                return 
                    GetNullableProperty(
                        () => Inner.ObsoleteAfter, 
                        () => Inner.ObsoleteAfterSpecified);
            }

            set
            {
                SetNullableProperty(
                    x => Inner.ObsoleteAfter = x, 
                    value, 
                    x => Inner.ObsoleteAfterSpecified = x);
            }
        }

        /// <summary>
        /// There is no setter, so a value can come only from a proxy the facade was built around.
        /// </summary>
        public DateTime? Delivery
        {
            get 
            { 
                return 
                    GetNullableProperty(
                        () => Inner.Delivery, 
                        () => Inner.DeliverySpecified);
            }
        }

        public DateTime? InitialFetch
        {
            get 
            { 
                return 
                    GetNullableProperty(
                        () => Inner.InitialFetch, 
                        () => Inner.InitialFetchSpecified);
            }
        }

        public DateTime? Reception
        {
            get 
            { 
                return 
                    GetNullableProperty(
                        () => Inner.Reception, 
                        () => Inner.ReceptionSpecified);
            }
            
            set
            {
                SetNullableProperty(
                    x => Inner.Reception = x,
                    value,
                    x => Inner.ReceptionSpecified = x);
            }
        }
    }
}
