using System.Xml;
using Osci.Configuration;
using Osci.Messaging.OsciTransport;
using Osci.Properties;

namespace Osci.MessageTypes
{
	/// <summary>
	/// Encapsulates a SOAP envelope that is a MsgBoxGetNext message for getting another
	/// status list of an ongoing request.
	/// This Message Type is defined by the OSCI Transport 1.2 specification.
	/// </summary>
	/// <example>
	/// The following example demonstrates how to list all messages from the message
	/// box and to receive all of them.
	/// <code>
	/// public void ReceiveAllMessages ()
	/// {
	///		// on the first request, hold the UniqueID for following requests
	///		UniqueId messageBoxRequestId = null;
	/// 
	///		var nextStatusListRequest = new MessageBoxGetNextStatusListRequest("http://somewhere");
	///		MessageBoxStatusListResponse response = null;
	///		do
	///		{
	///			if (response == null)
	///			{
	///				// this is the first request, get it from the MessageBoxStatusListRequest-request
	///				MessageBoxStatusListRequest statusListRequest = new MessageBoxStatusListRequest("http://somewhere");
	///				response = statusListRequest.Send();
	///				messageBoxRequestId = response.MessageId;
	///			}
	///			else
	///			{
	///				nextStatusListRequest.MessageBoxRequestId = messageBoxRequestId;
	///				response = nextStatusListRequest.Send();
	///			}
	///
	///			foreach (MessageAttributes attributes in response.StatusList)
	///			{
	///				// request one message
	///				var msgFetchRequest = new MessageBoxFetchRequest("http://somewhere");
	///				msgFetchRequest.MessageSelector = new MessageSelector(attributes.Id, null);
	///				MessageBoxFetchResponse msgFetchResponse = msgFetchRequest.Send();
	///			}
	///		} while (response.IsLastMessageBoxResponse == false);
	/// }
	/// </code>
	/// </example>
	public class MessageBoxGetNextStatusListRequest : MessageBoxGetNextRequest
	{
		/// <summary>
		/// Creates a instance of <see cref="MessageBoxGetNextStatusListRequest"/> using the 
		/// specified endpoint locator, message box request id and this default message
		/// configuration.
		/// </summary>
		/// <param name="endpointLocator">The location of the message box as 
		/// <see cref="EndpointLocator"/> instance.</param>
		/// <param name="messageBoxRequestId">The id of the initial request.</param>
		public MessageBoxGetNextStatusListRequest(EndpointLocator endpointLocator, UniqueId messageBoxRequestId) : this(endpointLocator, null, messageBoxRequestId)
		{}

		/// <summary>
		/// Creates a instance of <see cref="MessageBoxGetNextStatusListRequest"/> using the 
		/// specified endpoint locator, message configuration and message box request id.
		/// </summary>
		/// <param name="endpointLocator">The location of the message box as 
		/// <see cref="EndpointLocator"/> instance.</param>
		/// <param name="endpointConfiguration">The custom configuration for the endpoint.</param>
		/// <param name="messageBoxRequestId">The id of the initial request.</param>
		public MessageBoxGetNextStatusListRequest(EndpointLocator endpointLocator, EndpointConfiguration endpointConfiguration, UniqueId messageBoxRequestId)
			: base(endpointLocator, endpointConfiguration, messageBoxRequestId)
		{}

		/// <summary>
		/// Sends a SOAP envelope containing the MsgBoxGetNext message via HTTP.
		/// </summary>
		/// <returns>The answer that contains ReceptionReceipt, X509TokenContainer,... depending on the request.</returns>
		public new MessageBoxStatusListResponse Send()
		{
			// The new modifier hides the base Send so callers get a typed
			// MessageBoxStatusListResponse; the request id given to the constructor travels with
			// the base request and ties this page to the initial status list request.
			return Send<MessageBoxStatusListResponse>();
		}
	}
}
