using System;
using System.IO;
using Osci.Configuration;
using Osci.Messaging.OsciTransport;
using Osci.Messaging.Serialization;

namespace Osci.MessageTypes
{
	/// <summary>
	/// Encapsulates a SOAP envelope that is a MsgBoxStatusList message to fetch the contents of
	/// the message box.
	/// This Message Type is defined by the OSCI Messaging 1.2 specification.
	/// </summary>
	/// <example>
	/// The following example demonstrates how to fetch all messages from the message box.
	/// <code>
	/// public void FetchAllMsgsFromMessageBox()
	/// {
	///		var statusListRequest = new MessageBoxStatusListRequest("http://somewhere");
	///		MessageBoxStatusListResponse response = statusListRequest.Send();
	///		
	///		foreach (MessageAttributes attributes in response.StatusList)
	///		{
	///			// request one message
	///			var msgFetchRequest = new MessageBoxFetchRequest("http://somewhere");
	///			msgFetchRequest.MessageSelector = new MessageSelector(attributes.Id, null);
	///			MessageBoxFetchResponse msgFetchResponse = msgFetchRequest.Send();
	///		}
	/// }
	/// </code>
	/// </example>
	public class MessageBoxStatusListRequest : OsciRequestBase
	{
		/// <summary>
		/// Null means no limit is sent; any set value is at least 1, which the setter enforces.
		/// </summary>
		private int? _maxListItems;

		/// <summary>
		/// Creates a instance of <see cref="MessageBoxStatusListRequest"/> using the 
		/// specified endpoint locator and this default message configuration.
		/// </summary>
		/// <param name="endpointLocator">The location of the message box as <see cref="EndpointLocator"/> instance.</param>
		public MessageBoxStatusListRequest(EndpointLocator endpointLocator)
			: this(endpointLocator, null)
		{}

		/// <summary>
		/// Creates a instance of <see cref="MessageBoxStatusListRequest"/> using the 
		/// specified endpoint locator and message configuration.
		/// </summary>
		/// <param name="endpointLocator">The location of the message box as <see cref="EndpointLocator"/> instance.</param>
		/// <param name="endpointConfiguration">The custom configuration for the endpoint.</param>
		public MessageBoxStatusListRequest(EndpointLocator endpointLocator, EndpointConfiguration endpointConfiguration)
			: base(endpointLocator, endpointConfiguration)
		{}

		/// <summary>
		/// Optional: specifies the maximum number of returned message attributes in status list.
		/// </summary>
		public int? MaxListItems
		{
			get { return _maxListItems; }
			set
			{
				// Null is allowed and clears the limit; zero or a negative count is rejected, so 0
				// and -5 throw while 1 is the smallest accepted value.
				if (value != null && value < 1)
				{
					throw new ArgumentOutOfRangeException();
				}
				_maxListItems = value;
			}
		}

		/// <summary>
		/// Optional: specifies the message attributes of messages for the status list.
		/// </summary>
		public MessageSelector MessageSelector
		{
			get; set;
		}

		/// <summary>
		/// Sends a SOAP envelope containing the MsgBoxStatusList message via HTTP.
		/// </summary>
		/// <returns>The answer that contains ReceptionReceipt, X509TokenContainer,... depending on the request.</returns>
		public MessageBoxStatusListResponse Send()
		{
			// The body is built from the backing field and the selector at send time, so changes
			// made after construction but before Send are included.
			var sendBody = new MessageBoxStatusListRequestBody(_maxListItems, MessageSelector);
			// The stream is disposed after Send returns, so the base Send must finish reading it
			// before returning.
			using (Stream content = XmlStream.CreateFrom(sendBody, true))
			{
				return Send<MessageBoxStatusListResponse>(content);
			}
		}

		/// <summary>
		/// Gets the SOAP action that is used for this message request type.
		/// </summary>
		protected internal override string SoapAction
		{
			// This action string identifies the request type to the endpoint and must match the
			// message body being sent.
			get { return @"http://www.osci.eu/ws/2008/05/transport/urn/messageTypes/MsgBoxStatusListRequest"; }
		}
	}
}
