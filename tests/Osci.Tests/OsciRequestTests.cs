/*
 * Drives OsciRequest against the in-process server of the shared "server" collection, then reads
 * the envelope the server stored last to see what went over the wire. The tests cover all optional
 * headers together, a caller-chosen message id with a one-time security token, endpoint and
 * credential configurators, and a SOAP action the WSDL has no operation for. Each test reads
 * LastStored right after its own Send. That works because xUnit runs the tests of one collection
 * one at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.Xml;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using System.Xml.Linq;
using System.ServiceModel.Description;
using Osci.Configuration;
using Osci.MessageTypes;
using Osci.Messaging.WsTrust;
using Osci.Messaging.OsciTransport;
using Osci.Messaging.Xkms;
using Xunit;
using static Osci.Tests.ServerFixture;

namespace Osci.Tests
{
	[Collection("server")]
	public class OsciRequestTests
	{
		private readonly ServerFixture _fixture;

		public OsciRequestTests(ServerFixture fixture)
		{
			_fixture = fixture;
		}

		/// <summary>
		/// Builds an XKMS compound result holding one successful ValidateResult under the given id,
		/// with a fresh key and a self-signed certificate for that key. The id lets a test find
		/// this result in the sent header.
		/// </summary>
		internal static CompoundResult XkmsResult(string id)
		{
			var key = TestCertificates.CreateKey();
			var result = new ValidateResult(id, "http://127.0.0.1/xkms", ResultMajor.Success);
			return new CompoundResult(new KeyInfoX509Data(TestCertificates.Create("xkms", key)), key, new[] { result });
		}

		[Fact]
		public void Send_CarriesEveryHeaderAndTheContentAndReadsTheResponse()
		{
			// Only the date goes over the wire: the stored header holds 2027-01-31, and the
			// receipt hands back the same DateTime.
			var obsoleteAfter = new DateTime(2027, 1, 31);
			var related = new UniqueId();
			var request = new OsciRequest(_fixture.Locate())
			{
				MessageTimestamps = new MessageTimestamps(obsoleteAfter),
				DeliveryReceiptDemand = new DeliveryReceiptDemand(),
				ReceptionReceiptDemand = new ReceptionReceiptDemand(new EndpointAddress("http://127.0.0.1:1/receipts"), false, true),
				From = new EndpointAddress("http://127.0.0.1:1/sender")
			};
			request.AddXkmsResult(XkmsResult("vr-send"));
			request.AddRelatesTo(related);
			request.AddAdditionalHeader(MessageHeader.CreateHeader("Extra", "urn:extra", "extra value"));

			// Send with only a content stream lets the request create its own MessageID, which is
			// read back below from the stored header.
			OsciResponse response = request.Send(Content("<Payload xmlns='urn:test'>hello</Payload>"));

			var header = _fixture.LastStored.Root.Element(Soap + "Header");
			var messageId = (string)header.Element(Wsa + "MessageID");
			Assert.Equal("http://www.osci.eu/ws/2008/05/transport/urn/messageTypes/OSCIRequest", (string)header.Element(Wsa + "Action"));
			Assert.Equal(related.ToString(), (string)header.Element(Wsa + "RelatesTo"));
			Assert.Equal("http://127.0.0.1:1/sender", (string)header.Element(Wsa + "From").Element(Wsa + "Address"));
			Assert.Equal("2027-01-31", (string)header.Element(OsciNs + "MsgTimeStamps").Element(OsciNs + "ObsoleteAfter"));
			Assert.NotNull(header.Element(OsciNs + "DeliveryReceiptDemand"));
			var receptionDemand = header.Element(OsciNs + "ReceptionReceiptDemand");
			// The reception demand is sent with echoRequest="true", and its endpoint is sent as
			// the ReplyTo address.
			Assert.Equal("true", (string)receptionDemand.Attribute("echoRequest"));
			Assert.Equal("http://127.0.0.1:1/receipts", (string)receptionDemand.Element(Wsa + "ReplyTo").Element(Wsa + "Address"));
			var xkms = header.Element((XNamespace)"http://www.w3.org/2002/03/xkms#" + "CompoundResult");
			Assert.Equal("vr-send", (string)xkms.Element((XNamespace)"http://www.w3.org/2002/03/xkms#" + "ValidateResult").Attribute("Id"));
			// The compound result must carry its XML signature into the header, not only its
			// ValidateResult.
			Assert.NotNull(xkms.Element((XNamespace)SignedXml.XmlDsigNamespaceUrl + "Signature"));
			Assert.Equal("extra value", (string)header.Element((XNamespace)"urn:extra" + "Extra"));
			Assert.Equal("hello", (string)_fixture.LastStored.Root.Element(Soap + "Body").Element((XNamespace)"urn:test" + "Payload"));

			Assert.NotNull(response.MessageId);
			// The response relates to the MessageID the request generated. The delivery receipt
			// names that same id, the timestamps that were sent and the RelatesTo value that was
			// added.
			Assert.Equal(messageId, response.RelatesTo.Value.ToString());
			Assert.Equal(messageId, response.DeliveryReceipt.ReceiptInfo.MessageId.ToString());
			Assert.Equal(obsoleteAfter, response.DeliveryReceipt.ReceiptInfo.MessageTimestamps.ObsoleteAfter);
			Assert.NotNull(response.DeliveryReceipt.ReceiptInfo.MessageTimestamps.Delivery);
			Assert.Equal(related, response.DeliveryReceipt.ReceiptInfo.RelatesTo.Single().Value);
			var content = XElement.Load(response.GetContent());
			Assert.Equal(messageId, (string)content.Element(OsciNs + "Stored").Attribute("MessageID"));
			// The stored content is expected to name the sent payload by its qualified name, so
			// the body must arrive with its namespace intact.
			Assert.Equal("{urn:test}Payload", (string)content.Element(OsciNs + "Stored").Element(OsciNs + "Content"));
			// GetContent and GetContentAsStream must yield the same XML for one response.
			Assert.Equal(content.ToString(), XElement.Load(response.GetContentAsStream()).ToString());
		}

		[Fact]
		public void Send_WithOneTimeTokenSendsTokenAndIdOnlyOnce()
		{
			var request = new OsciRequest(_fixture.Locate());
			var id = new UniqueId();
			var document = new XmlDocument();
			var token = document.CreateElement("t", "Token", "urn:token");
			token.InnerText = "once";
			var response = new RequestSecurityTokenResponse { Context = "urn:context" };
			response.AddElement(token);

			// This overload takes a MessageID and a token collection that apply to this call only.
			request.Send(id, new RequestSecurityTokenResponseCollection { response }, Content("<A xmlns='urn:test'/>"));

			var header = _fixture.LastStored.Root.Element(Soap + "Header");
			Assert.Equal(id.ToString(), (string)header.Element(Wsa + "MessageID"));
			var collection = header.Element((XNamespace)"http://docs.oasis-open.org/ws-sx/ws-trust/200512/" + "RequestSecurityTokenResponseCollection");
			Assert.Equal("once", (string)collection.Descendants((XNamespace)"urn:token" + "Token").Single());

			// A plain Send afterwards gets a fresh MessageID and no token collection, so neither
			// the id nor the token stays on the request.
			request.Send(Content("<B xmlns='urn:test'/>"));
			header = _fixture.LastStored.Root.Element(Soap + "Header");
			Assert.NotEqual(id.ToString(), (string)header.Element(Wsa + "MessageID"));
			Assert.Null(header.Element((XNamespace)"http://docs.oasis-open.org/ws-sx/ws-trust/200512/" + "RequestSecurityTokenResponseCollection"));
			// A null id is refused even when the token collection is empty.
			Assert.Throws<ArgumentNullException>(() => request.Send(null, new RequestSecurityTokenResponseCollection(), Content("<C/>")));
		}

		/// <summary>
		/// Implements both configurator interfaces and copies out what it is handed. This lets the
		/// test see the values that the other configurators set on the same endpoint and
		/// credentials.
		/// </summary>
		private class RecordingConfigurator : IEndpointConfigurator, IClientCredentialsConfigurator
		{
			public long MaxReceivedMessageSize;
			public string UserName;

			public void Configure(ServiceEndpoint endpoint)
			{
				MaxReceivedMessageSize = ((CustomBinding)endpoint.Binding).Elements.Find<TransportBindingElement>().MaxReceivedMessageSize;
			}

			public void Configure(ClientCredentials credentials)
			{
				UserName = credentials.UserName.UserName;
			}
		}

		[Fact]
		public void Send_AppliesTheEndpointConfiguration()
		{
			var recorder = new RecordingConfigurator();
			var configuration = new EndpointConfiguration { new MaxReceivedMessageSizeConfigurator(100000), new UserNamePasswordConfigurator("user", "secret") };
			// The casts choose which Add overload takes the recorder. Because it implements both
			// interfaces, a call without a cast could not choose between them.
			configuration.Add((IEndpointConfigurator)recorder);
			configuration.Add((IClientCredentialsConfigurator)recorder);
			new OsciRequest(_fixture.Locate(), configuration).Send(Content("<A xmlns='urn:test'/>"));
			// The recorder reads back the size and user name set by the configurators added before
			// it, so those were applied to the very endpoint and credentials it receives.
			Assert.Equal(100000, recorder.MaxReceivedMessageSize);
			Assert.Equal("user", recorder.UserName);
		}

		/// <summary>
		/// A request type whose SoapAction names no operation in the service's WSDL. Its base
		/// receives the locator and null as its second argument.
		/// </summary>
		private class UnknownRequest : OsciRequestBase
		{
			public UnknownRequest(EndpointLocator locator) : base(locator, null)
			{
			}

			protected internal override string SoapAction
			{
				get { return "urn:not-in-the-wsdl"; }
			}

			/// <summary>
			/// Sends through the protected generic Send, so the base class handles the unknown
			/// action as it would any request's.
			/// </summary>
			public OsciResponse Send()
			{
				return Send<OsciResponse>(Content("<A/>"));
			}
		}

		[Fact]
		public void Send_RefusesAnActionTheWsdlHasNoOperationFor()
		{
			var error = Assert.Throws<OsciException>(() => new UnknownRequest(_fixture.Locate()).Send());
			Assert.Contains("SOAP action urn:not-in-the-wsdl", error.Message);
			// A null SoapFault shows the error is not a fault returned by the service; the message
			// names the offending action.
			Assert.Null(error.SoapFault);
		}
	}
}
