using System.IO;
using Osci.Configuration;
using Osci.Messaging.OsciTransport;
using Osci.Messaging.Serialization;

namespace Osci.MessageTypes
{
	/// <summary>
	///	Encapsulates a SOAP envelope that is a MsgBoxFetch message to fetch messages from 
	/// the message box.
	/// This Message Type is defined by the OSCI Transport 1.2 specification.
	/// </summary>
	/// <example>
	/// The following example demonstrates how to fetch a messages from the message
	/// box.
	/// <code>
	///	public void FetchAMessageWithAttachment (UniqueId messageIdToFetch)
	///	{
	///		// fetch message with id 'messageIdToFetch'
	///		var msgFetchRequest = new MessageBoxFetchRequest(@"http://somewhere");
	///		msgFetchRequest.MessageSelector = new MessageSelector(messageIdToFetch, null);
	///		MessageBoxFetchResponse msgFetchResponse = msgFetchRequest.Send();
	///	}
	/// </code>
	/// </example>
	public class MessageBoxFetchRequest : OsciRequestBase
	{
		/// <summary>
		/// Creates a instance of <see cref="MessageBoxFetchRequest"/> using the 
		/// specified endpoint locator and this default message configuration.
		/// </summary>
		/// <param name="endpointLocator">The location of the message box as <see cref="EndpointLocator"/> instance.</param>
		public MessageBoxFetchRequest(EndpointLocator endpointLocator)
			: this(endpointLocator, null)
		{}

		/// <summary>
		/// Creates a instance of <see cref="MessageBoxFetchRequest"/> using the 
		/// specified endpoint locator and message configuration.
		/// </summary>
		/// <param name="endpointLocator">The location of the message box as <see cref="EndpointLocator"/> instance.</param>
		/// <param name="endpointConfiguration">The custom configuration for the endpoint.</param>
		public MessageBoxFetchRequest(EndpointLocator endpointLocator, EndpointConfiguration endpointConfiguration)
			: base(endpointLocator, endpointConfiguration)
		{}

		/// <summary>
		/// Specifies the messages that should be fetched.
		/// </summary>
		public MessageSelector MessageSelector
		{
			get; set;
		}
		
		/// <summary>
		/// Sends a SOAP envelope containing the MsgBoxFetch message via HTTP.
		/// </summary>
		/// <returns>The answer that contains ReceptionReceipt, X509TokenContainer,... depending on the request.</returns>
		public new MessageBoxFetchResponse Send()
		{
			// A null MessageSelector is passed on unchanged; what the body does with it is decided
			// by MessageBoxFetchRequestBody.
			var sendBody = new MessageBoxFetchRequestBody(MessageSelector);
			// The stream lives only for the duration of the call, so the response must not depend
			// on it after Send returns.
			using (Stream content = XmlStream.CreateFrom(sendBody, true))
			{
				return Send<MessageBoxFetchResponse>(content);
			}
		}

		/// <summary>
		/// Gets the SOAP action that is used for this message request type.
		/// </summary>
		protected internal override string SoapAction
		{
			// This action string must match the MsgBoxFetch body, or the endpoint receives an
			// action that does not fit the content.
			get { return "http://www.osci.eu/ws/2008/05/transport/urn/messageTypes/MsgBoxFetchRequest"; }
		}
	}
}
