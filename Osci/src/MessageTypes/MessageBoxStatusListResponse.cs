/*
 * Exposes the status list from the body of a message box status list response. The list is read
 * lazily on first access of StatusList: the body is deserialized through the proxy type and then
 * converted back to the facade MessageStatusList.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Osci.Messaging.Core;
using Osci.Messaging.OsciTransport;

namespace Osci.MessageTypes
{
	/// <summary>
	/// Encapsulates a peek at the MsgBoxStatusListResponse.
	/// </summary>
	public class MessageBoxStatusListResponse : MessageBoxResponseBase
	{
		#region Fields

		private IEnumerable<MessageAttributes> _statusList;

		#endregion

		#region Properties

		/// <summary>
		/// Gets a list of matching MessageBoxStatusListResponse.
		/// </summary>
		public IEnumerable<MessageAttributes> StatusList
		{
			get
			{
				// A null field means the body has not been read yet, and InitializeStatusList
				// replaces it on the first access.
				if (_statusList == null)
				{
					InitializeStatusList();
				}
				return _statusList;
			}
		}

		#endregion

		internal MessageBoxStatusListResponse()
		{}

		#region Methods

		private void InitializeStatusList()
		{
			MessageStatusList statusList = GetReceivedStatusList();
			_statusList = statusList == null ? Enumerable.Empty<MessageAttributes>() : statusList.MessageAttributes;
		}

		private MessageStatusList GetReceivedStatusList()
		{
			using (XmlReader content = GetSoapMessageBodyReader())
			{
				// A missing body yields null here, which InitializeStatusList turns into an empty
				// sequence rather than a null list.
				if (content == null)
				{
					return null;
				}
				var xmlSerializer = new XmlSerializer(MessagingTypeConverter.GetProxyType(typeof (MessageStatusList)));
				return (MessageStatusList) MessagingTypeConverter.ConvertToFacadeType(xmlSerializer.Deserialize (content));
			}
		}
		#endregion
	}
}
