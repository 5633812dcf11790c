using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Xml;
using Osci.Messaging.Core;
using Osci.Messaging.WsAddressing;
using Osci.ProxyTypes.OsciTransport;

namespace Osci.Messaging.OsciTransport
{
    /// <summary>
    /// Represents the metadata accompanying an OSCI 2.0 message.
    /// </summary>
    public class MessageAttributes : FacadeType<MsgAttributeListType>
    {
        /// <summary>
        /// Each cached field is filled on first access; a null result is recomputed on the next
        /// access.
        /// </summary>
        private UniqueId _messageId;
        private EndpointAddress _from;
        private IEnumerable<Relationship> _relatesTo;
        private TypeOfBusinessScenario _typeOfBusinessScenario;

        internal MessageAttributes()
        {
        }

        /// <summary>
        /// Gets the message ID of this OSCI 2.0 message.
        /// </summary>
        /// <value>The message ID of this OSCI 2.0 message.</value>
        public UniqueId MessageId
        {
            get
            {
                // A missing message ID yields null rather than an exception.
                if (_messageId == null && Inner.MessageID != null)
                {
                    _messageId = new UniqueId(Inner.MessageID.Value);
                }

                return _messageId;
            }
        }

        /// <summary>
        /// Gets the message ID(s) of message(s) that is/are associated with this OSCI 2.0 message.
        /// </summary>
        /// <value>The message ID(s).</value>
        public IEnumerable<Relationship> RelatesTo
        {
            get
            {
                // Materialized with ToList once, so every enumeration returns the same facade
                // instances. A missing list becomes an empty sequence, never null.
                return _relatesTo ?? (_relatesTo = Inner.RelatesTo == null
                    ? Enumerable.Empty<Relationship>()
                    : Inner.RelatesTo.Select(r => (Relationship)MessagingTypeConverter.ConvertToFacadeType(r))
                        .ToList());
            }
        }

        /// <summary>
        /// Gets the message sender.
        /// </summary>
        public EndpointAddress From
        {
            get
            {
                if (_from == null)
                {
                    _from = EndpointAddressConverter.FromEndpointReferenceType(Inner.From);
                }

                return _from;
            }
        }

        /// <summary>
        /// Gets the type of business scenario that the OSCI 2.0 message belong to.
        /// </summary>
        public TypeOfBusinessScenario TypeOfBusinessScenario
        {
            get
            {
                if (_typeOfBusinessScenario == null)
                {
                    // An empty or null value maps to null, so the null check above lets the lookup
                    // repeat on every access. Inner.TypeOfBusinessScenario itself is not
                    // null-checked and throws if absent.
                    _typeOfBusinessScenario = string.IsNullOrEmpty(Inner.TypeOfBusinessScenario.Value)
                        ? null
                        : TypeOfBusinessScenario.FromString(Inner.TypeOfBusinessScenario.Value);
                }

                return _typeOfBusinessScenario;
            }
        }

        /// <summary>
        /// Gets the message size in bytes.
        /// </summary>
        /// <remarks>The message size corresponds to the total size of all message payload parts.</remarks>
        public int MessageSize
        {
            get { return Inner.MsgSize; }
        }

        /// <summary>
        /// Gets the obsolete date until the message needs to be kept in the data box.
        /// </summary>
        public DateTime? ObsoleteAfter
        {
            get
            {
                // Null when the specified flag is false, whatever date the field holds.
                return GetNullableProperty(() => Inner.ObsoleteAfterDate, () => Inner.ObsoleteAfterDateSpecified);
            }
        }

        /// <summary>
        /// Gets the time the message was delivered to the message box.
        /// </summary>
        public DateTime DeliveryTime
        {
            // Not nullable: an unset proxy field returns DateTime's default value.
            get { return Inner.DeliveryTime; }
        }

        /// <summary>
        /// Gets the point in time the message was first downloaded from the message box if it was downloaded before.
        /// </summary>
        public DateTime? InitialFetchedTime
        {
            get
            {
                return GetNullableProperty(() => Inner.InitialFetchedTime,
                    () => Inner.InitialFetchedTimeSpecified);
            }
        }
    }
}
