/*
 * Sends messages to the fixture server through OsciRequest and reads them back with the message
 * box requests: status lists and their paging, fetch, get-next, close and reception receipts.
 * SendPlain sends one body and returns its message id, taken from the envelope the server stored
 * last. That lookup is only correct because the collection runs its tests one after another. Every
 * test selects the messages by the ids it sent itself, so messages that other tests left on the
 * server do not change the results. Follow-up requests reuse the RequestId from an earlier
 * response to continue or close that same box request.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using System.Xml.Linq;
using Osci.MessageTypes;
using Osci.Messaging.OsciTransport;
using Osci.Messaging.WsAddressing;
using Xunit;
using static Osci.Tests.ServerFixture;

namespace Osci.Tests
{
	[Collection("server")]
	public class MessageBoxTests
	{
		private readonly ServerFixture _fixture;
		private readonly EndpointLocator _locator;

		public MessageBoxTests(ServerFixture fixture)
		{
			_fixture = fixture;
			// Every request in the class goes to the endpoint that this one locator has selected.
			_locator = fixture.Locate();
		}

		private UniqueId SendPlain(string payload)
		{
			// A fixed ObsoleteAfter value is set so that status list entries can be checked
			// against it; Content comes from ServerFixture.
			new OsciRequest(_locator) { MessageTimestamps = new MessageTimestamps(new DateTime(2027, 3, 1)) }.Send(Content(payload));
			// The id is read from the stored envelope's WS-Addressing MessageID header.
			return new UniqueId((string)_fixture.LastStored.Root.Element(Soap + "Header").Element(Wsa + "MessageID"));
		}

		[Fact]
		public void StatusList_PagesThroughTheMatchingMessages()
		{
			var first = SendPlain("<A xmlns='urn:test'/>");
			var second = SendPlain("<B xmlns='urn:test'>bb</B>");

			// With MaxListItems set to 1 and two matching ids, the first page holds one entry and
			// reports one item still pending.
			var list = new MessageBoxStatusListRequest(_locator) { MaxListItems = 1, MessageSelector = MessageSelector.SelectByMessageId(new[] { first, second }) }.Send();
			var entry = list.StatusList.Single();
			Assert.Equal(first, entry.MessageId);
			Assert.Equal(1, list.ItemsPending);
			Assert.Null(list.NoMessageAvailable);
			Assert.Equal(new DateTime(2027, 3, 1), entry.ObsoleteAfter);
			// The delivery time must lie within one minute of now.
			Assert.True(DateTime.UtcNow - entry.DeliveryTime.ToUniversalTime() < TimeSpan.FromMinutes(1));
			Assert.Null(entry.InitialFetchedTime);
			// The size equals the length of the body as the server serializes it, with double
			// quotes and a self-closing tag, not the length of the string that was passed in.
			Assert.Equal("<A xmlns=\"urn:test\" />".Length, entry.MessageSize);

			// Paging continues under the first response's RequestId, which the server returns
			// unchanged.
			var next = new MessageBoxGetNextStatusListRequest(_locator, list.RequestId).Send();
			Assert.Equal(list.RequestId, next.RequestId);
			Assert.Equal(second, next.StatusList.Single().MessageId);
			Assert.Equal(0, next.ItemsPending);

			// Once the list is used up, the server returns an empty list with the NoMatch reason,
			// and ItemsPending becomes null.
			var last = new MessageBoxGetNextStatusListRequest(_locator, list.RequestId).Send();
			Assert.Empty(last.StatusList);
			Assert.Same(MessageBoxReason.NoMatch, last.NoMessageAvailable);
			Assert.Null(last.ItemsPending);
		}

		[Fact]
		public void Fetch_GivesTheStoredMessageWithEveryHeaderAndBody()
		{
			var key = TestCertificates.CreateKey();
			var certificate = TestCertificates.Create("token", key);
			var related = new UniqueId();
			// Every optional header is set, so the fetch below can check that each one comes back.
			var request = new OsciRequest(_locator)
			{
				MessageTimestamps = new MessageTimestamps(new DateTime(2027, 2, 1)),
				DeliveryReceiptDemand = new DeliveryReceiptDemand(true, false),
				ReceptionReceiptDemand = new ReceptionReceiptDemand(new EndpointAddress("http://127.0.0.1:1/receipts"), false, true),
				FetchedNotificationDemand = new FetchedNotificationDemand(new EndpointAddress("http://127.0.0.1:1/fetched")),
				X509TokenContainer = new X509TokenContainer(new X509TokenInfo(certificate, new X509TokenApplication("body", DateTime.UtcNow))),
				ReplyTo = new EndpointAddress("http://127.0.0.1:1/reply"),
				From = new EndpointAddress("http://127.0.0.1:1/sender")
			};
			request.AddXkmsResults(OsciRequestTests.XkmsResult("vr-1"), OsciRequestTests.XkmsResult("vr-2"));
			request.AddRelatesTo(related);
			request.AddAdditionalHeader(MessageHeader.CreateHeader("Extra", "urn:extra", "extra value"));
			request.Send(Content("<Letter xmlns='urn:test'><Line>Dear reader</Line></Letter>"));
			var sentId = new UniqueId((string)_fixture.LastStored.Root.Element(Soap + "Header").Element(Wsa + "MessageID"));

			// The selector matches only the message just sent, so nothing is pending after it.
			var response = new MessageBoxFetchRequest(_locator) { MessageSelector = MessageSelector.SelectByMessageId(sentId) }.Send();
			Assert.Equal(0, response.ItemsPending);
			Assert.NotNull(response.RequestId);
			var fetched = response.GetFetchedMessage();

			Assert.Equal(sentId, fetched.MessageId);
			Assert.Equal(new DateTime(2027, 2, 1), fetched.MessageTimestamps.ObsoleteAfter);
			Assert.True(fetched.DeliveryReceiptDemand.RequireQualifiedTimestamp);
			Assert.Equal("http://127.0.0.1:1/receipts", fetched.ReceptionReceiptDemand.ReplyTo.Uri.ToString());
			Assert.True(fetched.ReceptionReceiptDemand.RequireEchoRequest);
			Assert.Equal("http://127.0.0.1:1/fetched", fetched.FetchedNotificationDemand.ReplyTo.Uri.ToString());
			Assert.Equal(certificate.Thumbprint, fetched.X509TokenContainer.Single().Certificate.Thumbprint);
			Assert.Equal("body", fetched.X509TokenContainer.Single().TokenApplication.Single().MessageItemReference);
			Assert.Equal(new[] { "vr-1", "vr-2" }, fetched.XkmsValidationResults.Select(r => r.ValidationResults.Single().Id));
			Assert.Equal(related, fetched.RelatesTo.Single().Value);
			Assert.Equal("http://127.0.0.1:1/reply", fetched.ReplyTo.Uri.ToString());
			Assert.Equal("http://127.0.0.1:1/sender", fetched.From.Uri.ToString());
			var extra = fetched.AdditionalHeaders.Single(h => h.Name == "Extra");
			Assert.Equal("urn:extra", extra.Namespace);
			// The header value is read by placing the header in a MessageHeaders collection and
			// reading it as a string.
			Assert.Equal("extra value", new MessageHeaders(MessageVersion.Soap12WSAddressing10) { (MessageHeader)extra }.GetHeader<string>(0));
			Assert.Equal("<Letter xmlns=\"urn:test\"><Line>Dear reader</Line></Letter>", fetched.Body);
			var envelope = XDocument.Load(response.GetFetchedMessageAsStream());
			// The raw stream must give the envelope exactly as the server stored it.
			Assert.Equal(_fixture.Server.Messages.Single(m => (string)m.Root.Element(Soap + "Header").Element(Wsa + "MessageID") == sentId.ToString()).ToString(), envelope.ToString());

			// With the flag set, the message fetched above no longer matches, so nothing is
			// returned and the reason is NoMatch.
			var again = new MessageBoxFetchRequest(_locator) { MessageSelector = MessageSelector.SelectByMessageId(sentId, true) }.Send();
			Assert.Null(again.GetFetchedMessage());
			Assert.Same(MessageBoxReason.NoMatch, again.NoMessageAvailable);
		}

		[Fact]
		public void GetNextMessage_FetchesTheNextMatchingMessage()
		{
			var first = SendPlain("<First xmlns='urn:test'/>");
			var second = SendPlain("<Second xmlns='urn:test'/>");

			var response = new MessageBoxFetchRequest(_locator) { MessageSelector = MessageSelector.SelectByMessageId(new[] { first, second }) }.Send();
			Assert.Equal(first, response.GetFetchedMessage().MessageId);
			Assert.Equal(1, response.ItemsPending);

			// The collection initializer passes the id of the message already received, and the
			// next fetch returns the second message.
			var next = new MessageBoxGetNextMessageRequest(_locator, response.RequestId) { first }.Send();
			Assert.Equal(second, next.GetFetchedMessage().MessageId);
			Assert.Equal("<Second xmlns=\"urn:test\" />", next.GetFetchedMessage().Body);
		}

		[Fact]
		public void Close_RemovesTheReceivedMessagesAndRefusesAnUnknownBox()
		{
			var first = SendPlain("<Kept xmlns='urn:test'/>");
			var second = SendPlain("<Received xmlns='urn:test'/>");
			var selector = MessageSelector.SelectByMessageId(new[] { first, second });
			var list = new MessageBoxStatusListRequest(_locator) { MessageSelector = selector }.Send();
			Assert.Equal(2, list.StatusList.Count());

			// Closing with the second id removes that message, and the status list afterwards
			// holds only the first.
			new MessageBoxCloseRequest(_locator, list.RequestId) { second }.Send();

			Assert.Equal(new[] { first }, new MessageBoxStatusListRequest(_locator) { MessageSelector = selector }.Send().StatusList.Select(a => a.MessageId));
			// Once closed, the box request is unknown, and a second close gives a SOAP fault that
			// names its id.
			var error = Assert.Throws<OsciException>(() => new MessageBoxCloseRequest(_locator, list.RequestId).Send());
			Assert.Contains("Unknown message box request " + list.RequestId, error.SoapFault.Message);
			// A RequestId the server never issued is refused in the same way.
			Assert.Throws<OsciException>(() => new MessageBoxGetNextStatusListRequest(_locator, new UniqueId()).Send());
		}

		[Fact]
		public void ReceptionReceipt_IsSignedForAFetchedMessageAndAResponse()
		{
			var key = TestCertificates.CreateKey();
			var certificate = TestCertificates.Create("recipient", key);
			var related = new UniqueId();
			// The demand asks for the request to be echoed, so the receipt for the fetched message
			// carries the whole message.
			var request = new OsciRequest(_locator) { ReceptionReceiptDemand = new ReceptionReceiptDemand(new EndpointAddress("http://127.0.0.1:1/receipts"), false, true) };
			request.AddRelatesTo(related);
			var response = request.Send(Content("<Signed xmlns='urn:test'>text</Signed>"));
			var sentId = new UniqueId((string)_fixture.LastStored.Root.Element(Soap + "Header").Element(Wsa + "MessageID"));
			var fetched = new MessageBoxFetchRequest(_locator) { MessageSelector = MessageSelector.SelectByMessageId(sentId) }.Send().GetFetchedMessage();

			// The receipt is signed with the separate RSA key and names the certificate through
			// the KeyInfo clause.
			var receipt = fetched.CreateReceptionReceipt(new KeyInfoX509Data(certificate), key);

			Assert.Equal(sentId, receipt.ReceiptInfo.MessageId);
			Assert.Equal(related, receipt.ReceiptInfo.RelatesTo.Single().Value);
			Assert.True(DateTime.UtcNow - receipt.ReceiptInfo.MessageTimestamps.Reception.Value.ToUniversalTime() < TimeSpan.FromMinutes(1));
			// The echo is the whole message, as MessageBuffer.WriteMessage writes it (binary XML).
			var echo = XDocument.Load(XmlDictionaryReader.CreateBinaryReader(receipt.ReceiptInfo.RequestEcho, XmlDictionaryReaderQuotas.Max));
			Assert.Equal("text", (string)echo.Root.Element(Soap + "Body").Element((XNamespace)"urn:test" + "Signed"));
			Assert.Equal(sentId.ToString(), (string)echo.Root.Element(Soap + "Header").Element(Wsa + "MessageID"));
			VerifySignature(receipt, certificate, "<Signed xmlns=\"urn:test\">text</Signed>");

			var responseReceipt = response.CreateReceptionReceipt(new KeyInfoX509Data(certificate), key);
			Assert.Equal(response.MessageId, responseReceipt.ReceiptInfo.MessageId);
			// The receipt for the response refers to the sent message and has no echo.
			Assert.Equal(sentId, responseReceipt.ReceiptInfo.RelatesTo.Single().Value);
			Assert.Null(responseReceipt.ReceiptInfo.RequestEcho);
			VerifySignature(responseReceipt, certificate, new StreamReader(response.GetContentAsStream()).ReadToEnd());

			// A certificate without a private key is refused for both kinds of receipt.
			Assert.Equal("Certificate must contain a private key.", Assert.Throws<ArgumentException>(() => fetched.CreateReceptionReceipt(certificate)).Message);
			Assert.Equal("Certificate must contain a private key.", Assert.Throws<ArgumentException>(() => response.CreateReceptionReceipt(certificate)).Message);
			// Mono keeps a certificate's private key only in a provider of type 1, which the
			// RSA-SHA256 signature refuses.
			var withKey = certificate.CopyWithPrivateKey(key);
			Assert.StartsWith("Wrong signing key CSP provider type.", Assert.Throws<ArgumentException>(() => fetched.CreateReceptionReceipt(withKey)).Message);
		}

		private static void VerifySignature(ReceptionReceipt receipt, System.Security.Cryptography.X509Certificates.X509Certificate2 certificate, string body)
		{
			var signature = receipt.Signature;
			var references = signature.SignedInfo.References.Cast<Reference>().ToArray();
			// The signature must reference the body first and the receipt info second.
			Assert.Equal(new[] { "body", receipt.ReceiptInfo.Id }, references.Select(r => r.Uri));
			using (var sha = SHA256.Create())
				Assert.Equal(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(body)), references[0].DigestValue);
			// The signature value is checked with the certificate's public key over the canonical
			// SignedInfo bytes.
			Assert.True(((RSACryptoServiceProvider)certificate.PublicKey.Key).VerifyData(TestCertificates.CanonicalSignedInfo(signature), "SHA256", signature.SignatureValue));
		}
	}
}
