using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Xml;
using Osci.Messaging.Core;
using Osci.Messaging.WsAddressing;
using Osci.ProxyTypes.OsciTransport;
using Osci.ProxyTypes.WsAddressing;

namespace Osci.Messaging.OsciTransport
{
    /// <summary>
    /// Represents an OSCI ReceiptInfo
    /// This structure contains all information about a business scenario.
    /// </summary>
    public class ReceiptInfo : FacadeType<ReceiptInfoType>
    {
        /// <summary>
        /// Each field caches the facade built from the matching Inner member, so repeated reads
        /// return the same object; setters refresh both the cache and Inner together.
        /// </summary>
        private UniqueId _messageId;
        private MessageTimestamps _messageTimestamps;
        private EndpointAddress _to;
        private EndpointAddress _from;
        private EndpointAddress _replyTo;
        private List<Relationship> _relatesTo;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReceiptInfo"/> class.
        /// </summary>
        /// <param name="messageId">The unique ID of this OSCI message (should be pre-generated).</param>
        /// <param name="timestamps">The timestamps of this OSCI message.</param>
        /// <param name="to">The address of the OSCI message's receiver.</param>
        /// <param name="replyTo">The address of the OSCI message's sender.</param>
        public ReceiptInfo(UniqueId messageId, MessageTimestamps timestamps, EndpointAddress to, EndpointAddress replyTo)
        {
            if (messageId == null)
                throw new ArgumentNullException("messageId");
            if (timestamps == null)
                throw new ArgumentNullException("timestamps");
            if (to == null)
                throw new ArgumentNullException("to");
            if (replyTo == null)
                throw new ArgumentNullException("replyTo");

            // This local Id is freshly generated and differs from MessageId, which identifies the
            // OSCI message itself.
            Id = new UniqueId().ToString();
            MessageId = messageId;
            MessageTimestamps = timestamps;
            To = to;
            ReplyTo = replyTo;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReceiptInfo"/> class (used by the MessagingTypeConverter).
        /// </summary>
        internal ReceiptInfo() { }

        /// <summary>
        /// Gets the local ID of this <see cref="ReceiptInfo"/> instance.
        /// </summary>
        public string Id
        {
            get { return Inner.Id; }
            internal set { Inner.Id = value; }
        }

        /// <summary>
        /// Gets the unique ID of this OSCI message.
        /// </summary>
        public UniqueId MessageId
        {
            get
            {
                // The facade is built from Inner only once and then reused.
                if (_messageId == null
                    && Inner.MessageID != null)
                    _messageId =
                        new UniqueId(Inner.MessageID.Value);

                return _messageId;
            }
            internal set
            {
                _messageId = value;
                // A null MessageId removes the element from Inner instead of writing an empty
                // value.
                Inner.MessageID = value == null
                                    ? null
                                    : new AttributedURIType() { Value = value.ToString() };
            }
        }

        /// <summary>
        /// Gets the timestamps of this OSCI message.
        /// </summary>
        public MessageTimestamps MessageTimestamps
        {
            get
            {
                // A null result from the converter is not cached, so the conversion is retried on
                // each read until a value exists.
                if (_messageTimestamps == null)
                    _messageTimestamps =
                        (MessageTimestamps)MessagingTypeConverter.ConvertToFacadeType(Inner.MsgTimeStamps);

                return _messageTimestamps;
            }
            internal set
            {
                _messageTimestamps = value;
                // The facade and Inner share the same timestamps proxy object, so later changes
                // through either one show in both.
                Inner.MsgTimeStamps = value == null ? null : value.Inner;
            }
        }

        /// <summary>
        /// Gets the target of this OSCI message (the receipt's receiver).
        /// </summary>
        public EndpointAddress To
        {
            get
            {
                // If Inner.To is also missing, this stays null and the conversion is repeated on
                // each read.
                if (_to == null)
                    _to = EndpointAddressConverter.FromEndpointReferenceType(Inner.To);

                return _to;
            }
            internal set
            {
                _to = value;
                Inner.To = EndpointAddressConverter.ToEndpointReferenceType(value);
            }
        }

        /// <summary>
        /// Gets the address of the receipt's sender.
        /// </summary>
        public EndpointAddress ReplyTo
        {
            get
            {
                if (_replyTo == null)
                    _replyTo = EndpointAddressConverter.FromEndpointReferenceType(Inner.ReplyTo);

                return _replyTo;
            }
            internal set
            {
                _replyTo = value;
                Inner.ReplyTo = EndpointAddressConverter.ToEndpointReferenceType(value);
            }
        }

        /// <summary>
        /// Gets the unique ID of the message that this receipt is a response to.
        /// </summary>
        public IEnumerable<Relationship> RelatesTo
        {
            get
            {
                // The list is built from Inner on first use so it holds relationships that were
                // already present before any Add call.
                InitializeRelatesTo();
                return _relatesTo;
            }
        }

        /// <summary>
        /// Adds the id of a message to the receipt info that this receipt is a response to.
        /// </summary>
        public void AddRelatesTo(Relationship relatesTo)
        {
            if (relatesTo == null)
                throw new ArgumentNullException("relatesTo");

            // Initialization must run before the Add, otherwise the first added item would replace
            // the entries loaded from Inner.
            InitializeRelatesTo();

            // The cached list and Inner.RelatesTo are both extended so that they stay in step;
            // duplicates are not checked and are added twice.
            _relatesTo.Add(relatesTo);
            Inner.RelatesTo =
                ArrayHelper.CreateExpanded<RelatesToType>(
                    Inner.RelatesTo, relatesTo.Inner);
        }

        /// <summary>
        /// Adds a range of message ids to the receipt info that this receipt is a response to.
        /// </summary>
        public void AddRelatesTo(IEnumerable<Relationship> relatesTo)
        {
            if (relatesTo == null)
                throw new ArgumentNullException("relatesTo");

            // Elements are added one at a time, so a null element throws partway through and
            // leaves the earlier ones added.
            foreach (Relationship each in relatesTo)
                AddRelatesTo(each);
        }

        /// <summary>
        /// Adds a range of message ids to the receipt info that this receipt is a response to.
        /// </summary>
        public void AddRelatesTo(params Relationship[] relatesTo)
        {
            AddRelatesTo((IEnumerable<Relationship>)relatesTo);
        }

        /// <summary>
        /// Adds the id of a message to the receipt info that this receipt is a response to.
        /// </summary>
        public void AddRelatesTo(UniqueId relatesTo)
        {
            // The check is repeated here so a null id fails with this parameter name before a
            // Relationship is built.
            if (relatesTo == null)
                throw new ArgumentNullException("relatesTo");
            AddRelatesTo(new Relationship(relatesTo));
        }

        /// <summary>
        /// Adds a range of message ids to the receipt info that this receipt is a response to.
        /// </summary>
        public void AddRelatesTo(IEnumerable<UniqueId> relatesTo)
        {
            if (relatesTo == null)
                throw new ArgumentNullException("relatesTo");

            foreach (UniqueId each in relatesTo)
                AddRelatesTo(each);
        }

        /// <summary>
        /// Adds a range of message ids to the receipt info that this receipt is a response to.
        /// </summary>
        public void AddRelatesTo(params UniqueId[] relatesTo)
        {
            AddRelatesTo((IEnumerable<UniqueId>)relatesTo);
        }

        /// <summary>
        /// Gets or sets the sender of the original message.
        /// </summary>
        public EndpointAddress From
        {
            get
            {
                if (_from == null)
                    _from = EndpointAddressConverter.FromEndpointReferenceType(Inner.From);

                return _from;
            }
            set
            {
                _from = value;
                Inner.From = EndpointAddressConverter.ToEndpointReferenceType(value);
            }
        }

        /// <summary>
        /// Gets or sets the echoed request (... of the original message).
        /// </summary>
        public byte[] RequestEcho
        {
            get { return Inner.RequestEcho; }
            set { Inner.RequestEcho = value; }
        }

        /// <summary>
        /// Specifies the role the issuer of this receipt takes.
        /// </summary>
        public ReceiptIssuerRole IssuerRole
        {
            get
            {
                // Only the two known proxy values are mapped; any other value of the proxy enum
                // throws on read.
                switch (Inner.ReceiptIssuerRole)
                {
                    case ReceiptInfoTypeReceiptIssuerRole.MsgBox:
                        return ReceiptIssuerRole.MessageBox;
                    case ReceiptInfoTypeReceiptIssuerRole.Recipient:
                        return ReceiptIssuerRole.Recipient;
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        private void InitializeRelatesTo()
        {
            if (_relatesTo == null)
            {
                // Each proxy entry is converted through MessagingTypeConverter, so every entry
                // must have a registered facade type.
                _relatesTo = Inner.RelatesTo == null
                    ? new List<Relationship>()
                    : Inner.RelatesTo.Select(
                        r => (Relationship)MessagingTypeConverter.ConvertToFacadeType(r)).ToList();
            }
        }
    }
}
