using Osci.Messaging.Core;
using Osci.ProxyTypes.OsciTransport;

namespace Osci.Messaging.OsciTransport
{
    /// <summary>
    /// Represents the response of a message box.
    /// </summary>
    public class MessageBoxResponse : FacadeType<MsgBoxResponseType>
    {
        internal MessageBoxResponse()
        {
        }

        /// <summary>
        /// Gets the message box request ID to identify the request to the message box.
        /// </summary>
        public string RequestId
        {
            get { return Inner.MsgBoxRequestID; }
        }

        /// <summary>
        /// Gets the number of messages that are in the box to be fetched.
        /// </summary>
        public int? ItemsPending
        {
            get
            {
                int pending;
                // Item holds either a count string or a no-message element. A non-numeric string
                // also yields null, as does the no-message case.
                return Inner.Item is string && int.TryParse((string)Inner.Item, out pending)
                    ? (int?)pending
                    : null;
            }
        }

        /// <summary>
        /// Gets the reason why no message is available in the message box.
        /// </summary>
        public MessageBoxReason NoMessageAvailable
        {
            get
            {
                // Null whenever the response carries a count instead of a no-message element.
                return Inner.Item is MsgBoxResponseTypeNoMessageAvailable
                    ? MessageBoxReason.FromString(((MsgBoxResponseTypeNoMessageAvailable)Inner.Item).reason)
                    : null;
            }
        }
    }
}
