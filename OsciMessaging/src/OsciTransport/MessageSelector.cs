using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Osci.Messaging.Core;
using Osci.Messaging.WsAddressing;
using Osci.ProxyTypes;
using Osci.ProxyTypes.OsciTransport;
using Osci.ProxyTypes.WsAddressing;

namespace Osci.Messaging.OsciTransport
{
    /// <summary>
    /// Represents a message selector which can be used to search for certain messges inside a message box.
    /// </summary>
    public class MessageSelector : FacadeType<MsgSelector>
    {
        /// <summary>
        /// These lists mirror the arrays in Inner; the Add methods keep both in step, so neither
        /// may be changed alone.
        /// </summary>
        private readonly List<UniqueId> _messageIds = new List<UniqueId>();
        private readonly List<Relationship> _relatesTo = new List<Relationship>();
        /// <summary>
        /// Constructs a new instance of the <see cref="MessageSelector"/> class.
        /// </summary>
        public MessageSelector()
        {
        }
        
        /// <summary>
        /// Each bound may be null for an open range. Only a from later than to is rejected, so
        /// equal bounds are allowed. The ID and relation lists are appended after the range is set.
        /// </summary>
        protected MessageSelector(DateTime? from, DateTime? to, IEnumerable<UniqueId> messageIds, IEnumerable<Relationship> relatesTo, bool newEntriesOnly)
        {
            if (from.HasValue && to.HasValue && from > to)
            {
                throw new ArgumentException("from denotes a point in time later than to.");
            }

            MessageBoxEntryFrom = from;
            MessageBoxEntryTo = to;
            NewEntriesOnly = newEntriesOnly;

            if (messageIds != null)
            {
                AddMessageIds(messageIds);
            }

            if (relatesTo != null)
            {
                AddRelatesTo(relatesTo);
            }
        }

        /// <summary>
        /// Creates a new empty message selector that will not match any message.
        /// </summary>
        /// <returns>A new empty message selector.</returns>
        public static MessageSelector Create()
        {
            // Same as SelectAll(): both return a selector with no criteria set.
            return new MessageSelector();
        }

        /// <summary>
        /// Creates a message selector that selects all messages in a message box.
        /// </summary>
        /// <returns>A message selector that will match any message set in the message box.</returns>
        public static MessageSelector SelectAll()
        {
            return new MessageSelector();
        }

        /// <summary>
        /// Sets only the new-entries flag, leaving range, IDs and relations unset.
        /// </summary>
        public static MessageSelector SelectAll(bool newEntriesOnly)
        {
            return new MessageSelector(null, null, null, null, newEntriesOnly);
        }

        /// <summary>
        /// Creates a message selector that selects messages based on the date they were delivered to a message box.
        /// </summary>
        /// <param name="from">The starting time.</param>
        /// <param name="to">The ending time.</param>
        /// <returns>A message selector that will match any message set in the message box between the given dates.</returns>
        public static MessageSelector SelectByDate(DateTime? from, DateTime? to)
        {
            return SelectByDate(from, to, false);
        }

        /// <summary>
        /// Creates a message selector that selects messages based on the date they were delivered to a message box.
        /// </summary>
        /// <param name="from">The starting time.</param>
        /// <param name="to">The ending time.</param>
        /// <param name="newEntriesOnly">Determines if only messages will be returned that have not been downloaded before.</param>
        /// <returns>A message selector that will match any message set in the message box between the given dates.</returns>
        public static MessageSelector SelectByDate(DateTime? from, DateTime? to, bool newEntriesOnly)
        {
            return new MessageSelector(from, to, null, null, newEntriesOnly);
        }

        /// <summary>
        /// Creates a message selector that selects messages based on the message ID.
        /// </summary>
        /// <param name="id">The message ID to select.</param>
        /// <returns>A message selector that will match any message in the message box with the given ID.</returns>
        public static MessageSelector SelectByMessageId(UniqueId id)
        {
            return SelectByMessageId(id, false);
        }

        /// <summary>
        /// Creates a message selector that selects messages based on the message ID.
        /// </summary>
        /// <param name="id">The message ID to select.</param>
        /// <returns>A message selector that will match any message in the message box with the given ID.</returns>
        public static MessageSelector SelectByMessageId(UniqueId id, bool newEntriesOnly)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            // One-element array; the null check above keeps the array free of nulls for the
            // overload below.
            return SelectByMessageId(new UniqueId[] { id }, newEntriesOnly);
        }

        /// <summary>
        /// Creates a message selector that selects messages based on the message ID.
        /// </summary>
        /// <param name="ids">The ID of the messages that should be selected.</param>
        /// <returns>A message selector that will match any message in the message box with any of the givene IDs.</returns>
        public static MessageSelector SelectByMessageId(IEnumerable<UniqueId> ids)
        {
            return SelectByMessageId(ids, false);
        }

        /// <summary>
        /// Creates a message selector that selects messages based on the message ID.
        /// </summary>
        /// <param name="ids">The ID of the messages that should be selected.</param>
        /// <returns>A message selector that will match any message in the message box with any of the givene IDs.</returns>
        public static MessageSelector SelectByMessageId(IEnumerable<UniqueId> ids, bool newEntriesOnly)
        {
            if (ids == null)
            {
                throw new ArgumentNullException("ids");
            }

            // Null elements are rejected before anything is added, so a bad input never yields a
            // partly filled selector. The sequence is enumerated twice, here and when added.
            if (ids.Any(id => id == null))
            {
                throw new ArgumentException("Enumerable must not contain null elements.");
            }

            return new MessageSelector(null, null, ids, null, newEntriesOnly);
        }

        /// <summary>
        /// Creates a message selector that selects messages based on the relation to other messages.
        /// </summary>
        /// <param name="relatesTo">The message ID of the message that the selected message should relate to.</param>
        /// <returns>A message selector that will match any message in the message box that relates to the given message ID.</returns>
        public static MessageSelector SelectByRelatesTo(UniqueId relatesTo)
        {
            return SelectByRelatesTo(relatesTo, false);
        }

        /// <summary>
        /// Creates a message selector that selects messages based on the relation to other messages.
        /// </summary>
        /// <param name="relatesTo">The message ID of the message that the selected message should relate to.</param>
        /// <returns>A message selector that will match any message in the message box that relates to the given message ID.</returns>
        public static MessageSelector SelectByRelatesTo(UniqueId relatesTo, bool newEntriesOnly)
        {
            if (relatesTo == null)
            {
                throw new ArgumentNullException("relatesTo");
            }

            return SelectByRelatesTo(new[] { relatesTo }, newEntriesOnly);
        }

        /// <summary>
        /// Creates a message selector that selects messages based on the relation to other messages.
        /// </summary>
        /// <param name="relatesTo">The message IDs of the messages that the selected message should relate to.</param>
        /// <returns>A message selector that will match any message in the message box that relates to the one of the given message IDs.</returns>
        public static MessageSelector SelectByRelatesTo(IEnumerable<UniqueId> relatesTo)
        {
            return SelectByRelatesTo(relatesTo, false);
        }

        /// <summary>
        /// Creates a message selector that selects messages based on the relation to other messages.
        /// </summary>
        /// <param name="relatesTo">The message IDs of the messages that the selected message should relate to.</param>
        /// <returns>A message selector that will match any message in the message box that relates to the one of the given message IDs.</returns>
        public static MessageSelector SelectByRelatesTo(IEnumerable<UniqueId> relatesTo, bool newEntriesOnly)
        {
            if (relatesTo == null)
            {
                throw new ArgumentNullException("relatesTo");
            }
            
            // Null IDs are passed through as null relationships so the overload below reports them
            // as an ArgumentException.
            return SelectByRelatesTo(relatesTo.Select(r => r == null ? null : new Relationship(r)), newEntriesOnly);
        }

        /// <summary>
        /// Creates a message selector that selects messages based on the relation to other messages.
        /// </summary>
        /// <param name="relatesTo">The relationship that the selected message should have with other messages.</param>
        /// <returns>A message selector that will match any message in the message box that is related to the given message.</returns>
        public static MessageSelector SelectByRelatesTo(Relationship relatesTo)
        {
            return SelectByRelatesTo(relatesTo, false);
        }

        /// <summary>
        /// Creates a message selector that selects messages based on the relation to other messages.
        /// </summary>
        /// <param name="relatesTo">The relationship that the selected message should have with other messages.</param>
        /// <returns>A message selector that will match any message in the message box that is related to the given message.</returns>
        public static MessageSelector SelectByRelatesTo(Relationship relatesTo, bool newEntriesOnly)
        {
            if (relatesTo == null)
            {
                throw new ArgumentNullException("relatesTo");
            }

            return SelectByRelatesTo(new[] { relatesTo }, newEntriesOnly);
        }

        /// <summary>
        /// Creates a message selector that selects messages based on the relation to other messages.
        /// </summary>
        /// <param name="relatesTo">The relation that the selected message should have with other messages.</param>
        /// <returns>A message selector that will match any message in the message box that is related to one of the given messages.</returns>
        public static MessageSelector SelectByRelatesTo(IEnumerable<Relationship> relatesTo)
        {
            return SelectByRelatesTo(relatesTo, false);
        }

        /// <summary>
        /// Creates a message selector that selects messages based on the relation to other messages.
        /// </summary>
        /// <param name="relatesTo">The relation that the selected message should have with other messages.</param>
        /// <returns>A message selector that will match any message in the message box that is related to one of the given messages.</returns>
        public static MessageSelector SelectByRelatesTo(IEnumerable<Relationship> relatesTo, bool newEntriesOnly)
        {
            if (relatesTo == null)
            {
                throw new ArgumentNullException("relatesTo");
            }

            // Checked up front so a null entry fails before any relation is added.
            if (relatesTo.Any(r => r == null))
            {
                throw new ArgumentException("Enumerable must not contain null elements.");
            }

            return new MessageSelector(null, null, null, relatesTo, newEntriesOnly);
        }

        /// <summary>
        /// Gets the set of message IDs that the selectors uses for selecting messages.
        /// </summary>
        public IEnumerable<UniqueId> MessageIds
        {
            // Returns the live list; it reflects later additions.
            get { return _messageIds; }
        }

        /// <summary>
        /// Adds the given message ID to the list of message IDs that should be checked for while selecting messages.
        /// </summary>
        /// <param name="id">The message ID to select.</param>
        public void AddMessageId(UniqueId id)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            _messageIds.Add(id);
            // Each add reallocates the proxy array, so adding n IDs copies O(n²) elements. IDs are
            // stored in their string form.
            Inner.MessageID = ArrayHelper.CreateExpanded(Inner.MessageID, new AttributedURIType { Value = id.ToString() });
        }

        /// <summary>
        /// Adds all of the given message IDs to the list of message IDs that should be checked for while selecting messages.
        /// </summary>
        /// <param name="ids">The IDs of the messages that should be selected.</param>
        public void AddMessageIds(IEnumerable<UniqueId> ids)
        {
            if (ids == null)
            {
                throw new ArgumentNullException("ids");
            }

            foreach (UniqueId id in ids)
            {
                AddMessageId(id);
            }
        }

        /// <summary>
        /// Adds all of the given message IDs to the list of message IDs that should be checked for while selecting messages.
        /// </summary>
        /// <param name="ids">The IDs of the messages that should be selected.</param>
        public void AddMessageIds(params UniqueId[] ids)
        {
            AddMessageIds((IEnumerable<UniqueId>)ids);
        }

        /// <summary>
        /// Gets the set of relations that the selectors uses for selecting messages.
        /// </summary>
        public IEnumerable<Relationship> RelatesTo
        {
            get { return _relatesTo; }
        }

        /// <summary>
        /// Adds the given message ID to the list of message IDs that should be checked for while selecting messages.
        /// </summary>
        /// <param name="relatesTo">The message ID of the message that the selected message should relate to.</param>
        public void AddRelatesTo(Relationship relatesTo)
        {
            if (relatesTo == null)
            {
                throw new ArgumentNullException("relatesTo");
            }

            _relatesTo.Add(relatesTo);
            // The relation's own proxy object is put into the array, not a copy, so later changes
            // to it appear in the selector.
            Inner.RelatesTo = ArrayHelper.CreateExpanded(Inner.RelatesTo, relatesTo.Inner);
        }

        /// <summary>
        /// Adds all of the given message IDs to the list of message IDs that should be checked for while selecting messages.
        /// </summary>
        /// <param name="relatesTo">The message IDs of the message that the selected message should relate to.</param>
        public void AddRelatesTo(IEnumerable<Relationship> relatesTo)
        {
            if (relatesTo == null)
            {
                throw new ArgumentNullException("relatesTo");
            }

            // Items are added one by one; a null item throws after the earlier ones were already
            // added.
            foreach (Relationship r in relatesTo)
            {
                AddRelatesTo(r);
            }
        }

        /// <summary>
        /// Adds all of the given message IDs to the list of message IDs that should be checked for while selecting messages.
        /// </summary>
        /// <param name="relatesTo">The message IDs of the message that the selected message should relate to.</param>
        public void AddRelatesTo(params Relationship[] relatesTo)
        {
            AddRelatesTo((IEnumerable<Relationship>)relatesTo);
        }

        /// <summary>
        /// Adds the given message ID to the list of message IDs that should be checked for while selecting messages.
        /// </summary>
        /// <param name="relatesTo">The message ID of the message that the selected message should relate to.</param>
        public void AddRelatesTo(UniqueId relatesTo)
        {
            if (relatesTo == null)
            {
                throw new ArgumentNullException("relatesTo");
            }

            AddRelatesTo(new Relationship(relatesTo));
        }

        /// <summary>
        /// Adds all of the given message IDs to the list of message IDs that should be checked for while selecting messages.
        /// </summary>
        /// <param name="relatesTo">The message IDs of the message that the selected message should relate to.</param>
        public void AddRelatesTo(IEnumerable<UniqueId> relatesTo)
        {
            if (relatesTo == null)
            {
                throw new ArgumentNullException("relatesTo");
            }

            // A null ID throws after the earlier ones were already added.
            foreach (UniqueId r in relatesTo)
            {
                AddRelatesTo(r);
            }
        }

        /// <summary>
        /// Adds all of the given message IDs to the list of message IDs that should be checked for while selecting messages.
        /// </summary>
        /// <param name="relatesTo">The message IDs of the message that the selected message should relate to.</param>
        public void AddRelatesTo(params UniqueId[] relatesTo)
        {
            AddRelatesTo((IEnumerable<UniqueId>)relatesTo);
        }

        /// <summary>
        /// Gets or sets the starting time to use when selecting messages based on the date they were delivered to a message box.
        /// </summary>
        public DateTime? MessageBoxEntryFrom
        {
            get { return GetNullableProperty(() => Inner.MsgBoxEntryTimeFrom, () => Inner.MsgBoxEntryTimeFromSpecified); }
            // Assigning null clears the specified flag, so the bound is omitted from the request.
            set { SetNullableProperty(x => Inner.MsgBoxEntryTimeFrom = x, value, x => Inner.MsgBoxEntryTimeFromSpecified = x); }
        }

        /// <summary>
        /// Gets or sets the ending time to use when selecting messages based on the date they were delivered to a message box.
        /// </summary>
        public DateTime? MessageBoxEntryTo
        {
            get { return GetNullableProperty(() => Inner.MsgBoxEntryTimeTo, () => Inner.MsgBoxEntryTimeToSpecified); }
            set { SetNullableProperty(x => Inner.MsgBoxEntryTimeTo = x, value, x => Inner.MsgBoxEntryTimeToSpecified = x); }
        }

        /// <summary>
        /// Gets or sets the application extension.
        /// </summary>
        public object Extension
        {
            get { return Inner.Extension; }
            set { Inner.Extension = value; }
        }

        /// <summary>
        /// Gets or sets the flag to indicate whether only those messages will be retrieved
        /// that have not been downloaded before.
        /// </summary>
        public bool? NewEntriesOnly
        {
            // Null means the flag is not sent at all, which differs from false being sent.
            get { return GetNullableProperty(() => Inner.newEntry, () => Inner.newEntrySpecified); }
            set { SetNullableProperty(x => Inner.newEntry = x, value, x => Inner.newEntrySpecified = x); }
        }
    }
}
