using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using Osci.Configuration;
using Osci.MessageChannel;
using Osci.MessageMapping;
using Osci.Messaging;
using Osci.Messaging.Core;
using Osci.Messaging.OsciTransport;
using Osci.Messaging.Serialization;
using Osci.Messaging.WsAddressing;
using Osci.Messaging.WsTrust;
using Osci.Messaging.Xkms;

namespace Osci.MessageTypes
{
	/// <summary>
	/// Encapsulates a SOAP envelope that is an Osci request message.
	/// This Message Type is defined by the OSCI Transport 1.2 specification.
	/// </summary>
	/// <example>
	/// The following example demonstrates how to encapsulate a piece of content in a SOAP
	/// envelope and send it to an endpoint.
	/// <code>
	/// public void SendOsciRequest ()
	/// {
	///		var request = new OsciRequest("http://somewhere");
	///		OsciResponse response = request.Send(null);
	/// }
	/// </code>
	/// 
	/// The following example demonstrates how to create an Osci request that requires
	/// some security related information.
	/// <code>
	/// public void SendOsciRequestWithXkmsAndSecurityToken ()
	/// {
	///		// create an XKMS result that is requested by the receiver
	///		var xkmsResult = new CompoundResult(ResultMajor.Success, null);
	/// 
	///		// create the request
	///		var request = new OsciRequest(@"http://somewhere");
	///		request.AddXkmsResult(xkmsResult);
	/// 
	///		// request a one time token
	///		var requestSecurityToken = new RequestSecurityToken(RstTypes.Issue, TokenUsageTypes.OneTime);
	///		var xmlSignatureAlgorithm = new XmlSignatureAlgorithm(SignatureMethod.DsaSha1, DigestMethod.Sha1);
	///		var signatureCertificate = new SignatureCertificate(xmlSignatureAlgorithm, oneTimeTokenCertificate);
	///		requestSecurityToken.SignatureCertificate = signatureCertificate.CreateCertificateData();
	/// 
	///		var requestCollection = new RequestSecurityTokenCollection(requestSecurityToken);
	///		var oneTimeTokenRequest = new OsciSecurityTokenRequest(@"http://somewhere", null);
	///		OsciResponse oneTimeTokenResponse = oneTimeTokenRequest.Send(requestCollection, null);
	/// 
	///		// IMPORTANT: this is not a good approach to get a certificate data for additional purposes!
	///		RequestSecurityTokenResponseCollection onetimeSecurityToken = oneTimeTokenResponse.OneTimeToken;
	///		RequestSecurityTokenResponse rstr = onetimeSecurityToken.RequestSecurityTokenResponses.FirstOrDefault();
	///		var wsSecurityData = rstr.WsSecurityData;
	/// 
	///		// IMPORTANT: get the tuple of certificate/private key to sign the request
	///		var certificate = wsSecurityData.SecurityTokenReference; // find the certificate
	/// 
	///		request.Send(requestSecurityToken.MessageId, oneTimeTokenSignature, oneTimeTokenCertificate.PrivateKey, null);
	/// }
	/// </code>
	/// </example>
	public class OsciRequest : OsciRequestBase
	{
		#region Fields
		/// <summary>
		/// The attribute maps every entry of this list to its own CompoundResult header, so each
		/// added result becomes one header.
		/// </summary>
		[OsciMessageHeader(Name = "CompoundResult", Namespace = "http://www.w3.org/2002/03/xkms#", IsCollection = true)]
		private readonly List<CompoundResult> _xkmsResults = new List<CompoundResult>();
		/// <summary>
		/// RelatesTo entries accumulate across calls and across sends, because nothing in this
		/// class ever clears the list.
		/// </summary>
		private readonly List<Relationship> _relatesTo = new List<Relationship>();
		/// <summary>
		/// The default reply address is the anonymous URI, so replies come back on the same
		/// connection unless a caller changes it.
		/// </summary>
		private EndpointAddress _replyTo = new EndpointAddress(EndpointAddress.AnonymousUri);
		#endregion

		/// <summary>
		/// Creates a instance of <see cref="OsciRequest"/> using the 
		/// specified endpoint locator and this default message configuration.
		/// </summary>
		/// <param name="endpointLocator">The location to send the message to.</param>
		public OsciRequest(EndpointLocator endpointLocator) : this(endpointLocator, null)
		{}

		/// <summary>
		/// Creates a instance of <see cref="OsciRequest"/> using the 
		/// specified endpoint locator and endpoint configuration.
		/// </summary>
		/// <param name="endpointLocator">The location to send the message to.</param>
		/// <param name="endpointConfiguration">The custom configuration for the endpoint.</param>
		public OsciRequest(EndpointLocator endpointLocator, EndpointConfiguration endpointConfiguration) : base(endpointLocator, endpointConfiguration)
		{}

		/// <summary>
		/// Creates a instance of <see cref="OsciRequest"/> using 
		/// this default message configuration.
		/// </summary>
		internal OsciRequest()
		{}

		#region Properties

		/// <summary>
		/// Gets or sets the message timestamps as <see cref="MessageTimestamps"/> instance.
		/// </summary>
		[OsciMessageHeader(Name = "MsgTimeStamps", Namespace = "http://www.osci.eu/ws/2008/05/transport")]
		public MessageTimestamps MessageTimestamps
		{
			get; set;
		}

		/// <summary>
		/// Gets or sets the delivery receipt demand as <see cref="DeliveryReceiptDemand"/> instance.
		/// </summary>
		[OsciMessageHeader(Name = "DeliveryReceiptDemand", Namespace = "http://www.osci.eu/ws/2008/05/transport")]
		public DeliveryReceiptDemand DeliveryReceiptDemand
		{
			get; set;
		}

		/// <summary>
		/// Gets or sets the reception receipt demand as <see cref="ReceptionReceiptDemand"/> instance.
		/// </summary>
		[OsciMessageHeader(Name = "ReceptionReceiptDemand", Namespace = "http://www.osci.eu/ws/2008/05/transport")]
		public ReceptionReceiptDemand ReceptionReceiptDemand
		{
			get; set;
		}

		/// <summary>
		/// Gets or sets the fetched notification demand as <see cref="FetchedNotificationDemand"/> instance.
		/// </summary>
		[OsciMessageHeader(Name = "FetchedNotificationDemand", Namespace = "http://www.osci.eu/ws/2008/05/transport")]
		public FetchedNotificationDemand FetchedNotificationDemand
		{
			get; set;
		}

		/// <summary>
		/// Gets or sets the X509 token container as <see cref="X509TokenContainer"/> instance.
		/// </summary>
		[OsciMessageHeader(Name = "X509TokenContainer", Namespace = "http://www.osci.eu/ws/2008/05/transport")]
		public X509TokenContainer X509TokenContainer
		{
			get; set;
		}

		/// <summary>
		/// Gets a list of XKMS validation results as <see cref="CompoundResult"/> instances.
		/// </summary>
		public IEnumerable<CompoundResult> XkmsValidationResults
		{
			get {return _xkmsResults;}
		}

		/// <summary>
		/// Adds an XKMS validation result as <see cref="CompoundResult"/> instance.
		/// </summary>
		public void AddXkmsResult(CompoundResult result)
		{
			// Null entries are rejected one by one, so a bulk add that meets a null stops partway
			// and keeps the entries already added.
			if (result == null) {throw new ArgumentNullException("result");}
			_xkmsResults.Add(result);
		}

		/// <summary>
		/// Adds an IEnumerable of XKMS validation results as <see cref="CompoundResult"/> instances.
		/// </summary>
		public void AddXkmsResults(IEnumerable<CompoundResult> results)
		{
			// Only the sequence itself is checked here; each element is checked by the single-item
			// overload.
			if (results == null) {throw new ArgumentNullException("results");}
			foreach (var result in results)
			{
				AddXkmsResult(result);
			}
		}

		/// <summary>
		/// Adds an IEnumerable of XKMS validation results as <see cref="CompoundResult"/> instances.
		/// </summary>
		public void AddXkmsResults(params CompoundResult[] results)
		{
			// The cast selects the IEnumerable overload; without it, the call would resolve back
			// to this params method.
			AddXkmsResults((IEnumerable<CompoundResult>)results);
		}

		/// <summary>
		/// Gets the SOAP addressing relatesTo reference.
		/// </summary>
		[WsAddressingMessageHeader(IsCollection = true)]
		public IEnumerable<Relationship> RelatesTo
		{
			get {return _relatesTo;}
		}

		/// <summary>
		/// Adds a SOAP addressing relatesTo reference as <see cref="UniqueId"/> instance.
		/// </summary>
		public void AddRelatesTo(UniqueId relatesTo)
		{
			// Each id is wrapped in a new Relationship; adding the same id twice produces two
			// headers, since duplicates are not removed.
			if (relatesTo == null) {throw new ArgumentNullException("relatesTo");}
			_relatesTo.Add(new Relationship(relatesTo));
		}

		/// <summary>
		/// Adds an IEnumerable of SOAP addressing relatesTo references as <see cref="UniqueId"/> instances.
		/// </summary>
		public void AddRelatesTo(IEnumerable<UniqueId> relatesTo)
		{
			// An exception part way through leaves the earlier ids in the list, so a failed call
			// is not undone.
			if (relatesTo == null) {throw new ArgumentNullException("relatesTo");}
			foreach (var uid in relatesTo)
			{
				AddRelatesTo(uid);
			}
		}

		/// <summary>
		/// Adds an IEnumerable of SOAP addressing relatesTo references as <see cref="UniqueId"/> instances.
		/// </summary>
		public void AddRelatesTo(params UniqueId[] relatesTo)
		{
			// The cast is needed so this call reaches the IEnumerable overload rather than
			// recursing into itself.
			AddRelatesTo((IEnumerable<UniqueId>)relatesTo);
		}

		/// <summary>
		/// Adds a SOAP addressing relatesTo reference as <see cref="Relationship"/> instance.
		/// </summary>
		public void AddRelatesTo(Relationship relatesTo)
		{
			// The Relationship is stored as given, so later changes to that object by the caller
			// show up in the header.
			if (relatesTo == null) {throw new ArgumentNullException("relatesTo");}
			_relatesTo.Add(relatesTo);
		}

		/// <summary>
		/// Adds an IEnumerable of SOAP addressing relatesTo references as <see cref="Relationship"/> instances.
		/// </summary>
		public void AddRelatesTo(IEnumerable<Relationship> relatesTo)
		{
			// Elements are added in enumeration order, and a null element throws after the earlier
			// ones have been stored.
			if (relatesTo == null) {throw new ArgumentNullException("relatesTo");}
			foreach (var r in relatesTo)
			{
				AddRelatesTo(r);
			}
		}

		/// <summary>
		/// Adds an IEnumerable of SOAP addressing relatesTo references as <see cref="Relationship"/> instances.
		/// </summary>
		public void AddRelatesTo(params Relationship[] relatesTo)
		{
			// The cast steers the call to the IEnumerable overload and avoids recursion into this
			// method.
			AddRelatesTo((IEnumerable<Relationship>)relatesTo);
		}

		/// <summary>
		/// Gets or sets the SOAP addressing ReplyTo endpoint as <see cref="EndpointAddress"/> value type.
		/// </summary>
		[WsAddressingMessageHeader]
		public EndpointAddress ReplyTo
		{
			get { return _replyTo; }
			set
			{
				// ReplyTo can never be null because the header is always written; a caller should
				// set the anonymous address instead.
				if (value == null) {throw new ArgumentNullException("value");}
				_replyTo = value;
			}
		}

		#endregion

		/// <summary>
		/// Sends a SOAP envelope containing the payload via HTTP.
		/// </summary>
		/// <param name="content">An OSCI asics container.</param>
		/// <returns>The answer that contains ReceptionReceipt, X509TokenContainer,... depending on the request.</returns>
		public OsciResponse Send(Stream content)
		{
			try
			{
				// Every plain Send gets a fresh MessageID, so sending the same request twice never
				// reuses an id.
				MessageId = new UniqueId();
				return Send<OsciResponse>(content);
			}
			finally
			{
				// The id is cleared even when sending fails, so a later send on this instance does
				// not carry a stale MessageID header.
				MessageId = null;
			}
		}

		/// <summary>
		/// Sends a SOAP envelope containing the payload, the MessageID and the one-time token via HTTP.
		/// </summary>
		/// <param name="messageId">The MessageID as UniqueId instance.</param>
		/// <param name="oneTimeToken">A valid RequestSecurityTokenResponseCollection.</param>
		/// <param name="content">An OSCI asics container.</param>
		/// <returns>The answer that contains ReceptionReceipt, X509TokenContainer,... depending on the request.</returns>
		public OsciResponse Send(UniqueId messageId, RequestSecurityTokenResponseCollection oneTimeToken,
								 Stream content)
		{
			// A token-backed send needs both the caller's id and the token, because the id ties
			// the request to the one-time token.
			if (messageId == null) {throw new ArgumentNullException("messageId");}
			if (oneTimeToken == null) {throw new ArgumentNullException("oneTimeToken");}
			try
			{
				MessageId = messageId;
				OneTimeToken = oneTimeToken;
				return Send<OsciResponse>(content);
			}
			finally
			{
				// Both headers are reset in finally, so the one-time token is never attached to a
				// following plain Send.
				MessageId = null;
				OneTimeToken = null;
			}
		}

		/// <summary>
		/// Gets the SOAP action that is used for this message request type.
		/// </summary>
		protected internal override string SoapAction
		{
			get { return "http://www.osci.eu/ws/2008/05/transport/urn/messageTypes/OSCIRequest"; }
		}

		#region common and chosen implementation

		/// <summary>
		/// This field is set only inside a Send call and is null at all other times; the attribute
		/// writes it as the MessageID header.
		/// </summary>
		[WsAddressingMessageHeader(Name = "MessageID")]
		internal UniqueId MessageId
		{
			get; set;
		}

		/// <summary>
		/// This header is non-null only during the token overload of Send.
		/// </summary>
		[OsciMessageHeader(Name = "RequestSecurityTokenResponseCollection", Namespace = "http://docs.oasis-open.org/ws-sx/ws-trust/200512/")]
		internal RequestSecurityTokenResponseCollection OneTimeToken
		{
			get; set;
		}

		#endregion
	}
}
