using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Osci.Messaging.Core;
using Osci.ProxyTypes.OsciTransport;

namespace Osci.Messaging.OsciTransport
{
    /// <summary>
    /// Represents an object that contains the status information of messages that exist inside a message box.
    /// </summary>
    public class MessageStatusList : FacadeType<MsgStatusListType>, IEnumerable<MessageAttributes>
    {
        private IEnumerable<MessageAttributes> _messageAttributes;
        internal MessageStatusList()
        {
        }

        /// <summary>
        /// Gets the list of messsage attributes.
        /// </summary>
        public IEnumerable<MessageAttributes> MessageAttributes
        {
            get
            {
                // Materialized once with ToList, so repeated enumeration returns the same facade
                // instances. A missing list gives an empty sequence.
                return _messageAttributes ?? (_messageAttributes = Inner.MsgAttributes == null
                    ? Enumerable.Empty<MessageAttributes>()
                    : Inner.MsgAttributes.Select(a => (MessageAttributes)MessagingTypeConverter.ConvertToFacadeType(a)).ToList());
            }
        }

        #region IEnumerable<MessageAttributes> Members
        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Collections.Generic.IEnumerator`1"/> that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<MessageAttributes> GetEnumerator()
        {
            return MessageAttributes.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// The non-generic enumerator delegates to the generic one, so both enumerate the same
        /// cached list.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
