/*
 * Checks that messaging facades survive conversion to their proxy types and a full XmlSerializer
 * cycle. RoundTrip converts a facade with MessagingTypeConverter, checks that the proxy has the
 * registered proxy type, serializes it, deserializes a new proxy and converts that back to the
 * facade type. FromXml starts from literal XML instead, so it tests how documents in the transport
 * namespace are parsed. Time values are compared after ToUniversalTime against one UTC constant,
 * so the checks hold whatever DateTimeKind the deserialized values carry.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.Xml;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using System.Xml.Serialization;
using Osci.Messaging.Core;
using Osci.Messaging.OsciTransport;
using Osci.Messaging.Serialization;
using Osci.Messaging.WsAddressing;
using Osci.Messaging.WsTrust;
using Osci.Messaging.Xkms;
using Xunit;
using Proxy = Osci.ProxyTypes;

namespace Osci.Tests
{
	/// <summary>
	/// Each facade built through its public API goes to its proxy, through XmlSerializer and
	/// back, and must keep its values.
	/// </summary>
	public class FacadeRoundTripTests
	{
		/// <summary>
		/// A converter result of another facade type makes the final cast throw
		/// InvalidCastException, and the stream is disposed once deserialization is done.
		/// </summary>
		internal static T RoundTrip<T>(T facade)
		{
			object proxy = MessagingTypeConverter.ConvertToProxyType(facade);
			// Type objects are unique per type, so reference equality checks that the proxy has
			// exactly the mapped proxy type.
			Assert.Same(MessagingTypeConverter.GetProxyType(typeof(T)), proxy.GetType());
			using (var stream = XmlStream.CreateFrom(proxy, true))
			{
				var copy = new XmlSerializer(proxy.GetType()).Deserialize(stream);
				return (T)MessagingTypeConverter.ConvertToFacadeType(copy);
			}
		}

		internal static T FromXml<T>(string xml)
		{
			// The proxy type is looked up from the facade type, so the XML root must match what
			// XmlSerializer expects for that proxy.
			var proxy = new XmlSerializer(MessagingTypeConverter.GetProxyType(typeof(T))).Deserialize(new StringReader(xml));
			return (T)MessagingTypeConverter.ConvertToFacadeType(proxy);
		}

		/// <summary>
		/// This UTC instant is the shared reference value; Time.Date, AddDays and AddSeconds derive
		/// the other values from it.
		/// </summary>
		private static readonly DateTime Time = new DateTime(2026, 12, 1, 10, 30, 0, DateTimeKind.Utc);

		[Fact]
		public void MessagingTypeConverter_RefusesTypesWithoutFacade()
		{
			// A plain object has no mapping in either direction and gives InvalidCastException,
			// while null passes through as null.
			Assert.Throws<InvalidCastException>(() => MessagingTypeConverter.ConvertToFacadeType(new object()));
			Assert.Throws<InvalidCastException>(() => MessagingTypeConverter.ConvertToProxyType(new object()));
			Assert.Null(MessagingTypeConverter.ConvertToFacadeType(null));
			// The mapping works both ways, here between MessageSelector and MsgSelector.
			Assert.Equal(typeof(Proxy.OsciTransport.MsgSelector), MessagingTypeConverter.GetProxyType(typeof(MessageSelector)));
			Assert.Equal(typeof(MessageSelector), MessagingTypeConverter.GetFacadeType(typeof(Proxy.OsciTransport.MsgSelector)));
		}

		[Fact]
		public void MessageSelector_KeepsDatesAndNewEntriesFlag()
		{
			// The third argument becomes NewEntriesOnly, which the copy must keep as true.
			var selector = MessageSelector.SelectByDate(Time, Time.AddDays(1), true);
			var copy = RoundTrip(selector);
			Assert.Equal(Time, copy.MessageBoxEntryFrom.Value.ToUniversalTime());
			Assert.Equal(Time.AddDays(1), copy.MessageBoxEntryTo.Value.ToUniversalTime());
			Assert.True(copy.NewEntriesOnly);

			// SelectAll leaves the optional fields unset, and after the round trip they must still
			// read as null, not as default values.
			copy = RoundTrip(MessageSelector.SelectAll());
			Assert.Null(copy.MessageBoxEntryFrom);
			Assert.Null(copy.NewEntriesOnly);
		}

		[Fact]
		public void MessageSelector_RejectsInvalidCriteria()
		{
			// A range whose end is one second before its start is enough to be refused.
			Assert.Throws<ArgumentException>(() => MessageSelector.SelectByDate(Time, Time.AddSeconds(-1)));
			// A null inside an id list gives ArgumentException, while a single null id gives
			// ArgumentNullException.
			Assert.Throws<ArgumentException>(() => MessageSelector.SelectByMessageId(new UniqueId[] { new UniqueId(), null }));
			Assert.Throws<ArgumentException>(() => MessageSelector.SelectByRelatesTo(new UniqueId[] { null }));
			Assert.Throws<ArgumentNullException>(() => MessageSelector.SelectByMessageId((UniqueId)null));
			// A start equal to the end is accepted and kept as an empty-width range.
			var selector = MessageSelector.SelectByDate(Time, Time);
			Assert.Equal(selector.MessageBoxEntryFrom, selector.MessageBoxEntryTo);
		}

		[Fact]
		public void MessageTimestamps_KeepSetValuesAndOmitUnsetOnes()
		{
			// The constructor argument becomes ObsoleteAfter, which is compared by date only, and
			// Reception is set through the initializer.
			var copy = RoundTrip(new MessageTimestamps(Time.Date) { Reception = Time });
			Assert.Equal(Time.Date, copy.ObsoleteAfter.Value.Date);
			Assert.Equal(Time, copy.Reception.Value.ToUniversalTime());
			Assert.Null(copy.Delivery);
			Assert.Null(copy.InitialFetch);
		}

		[Fact]
		public void Demands_KeepReplyToAndFlags()
		{
			var replyTo = new EndpointAddress("http://127.0.0.1:1/reply");
			// The two flags map in order to RequireQualifiedTimestamp and RequireEchoRequest, as
			// the assertions below check.
			var delivery = RoundTrip(new DeliveryReceiptDemand(replyTo, true, false));
			Assert.Equal(replyTo, delivery.ReplyTo);
			Assert.True(delivery.RequireQualifiedTimestamp);
			Assert.False(delivery.RequireEchoRequest);

			var reception = RoundTrip(new ReceptionReceiptDemand(replyTo, false, true));
			Assert.Equal(replyTo, reception.ReplyTo);
			Assert.True(reception.RequireEchoRequest);

			// A demand built without an address replies to the anonymous WS-Addressing URI.
			Assert.Equal(EndpointAddress.AnonymousUri, RoundTrip(new DeliveryReceiptDemand()).ReplyTo.Uri);
			Assert.Equal(replyTo, RoundTrip(new FetchedNotificationDemand(replyTo)).ReplyTo);
			Assert.Throws<ArgumentNullException>(() => new ReceptionReceiptDemand(null));
		}

		[Fact]
		public void Relationship_KeepsValueAndType()
		{
			var id = new UniqueId();
			// Without a relationship type, ToUniqueId gives back the plain value.
			var plain = RoundTrip(new Relationship(id));
			Assert.Equal(id, plain.Value);
			Assert.Equal(id, plain.ToUniqueId());

			var typed = RoundTrip(new Relationship(id, new UniqueId("urn:relation:other")));
			Assert.Equal("urn:relation:other", typed.RelationshipType.ToString());
			// A custom relationship type cannot become a bare UniqueId, but the WS-Addressing
			// reply type, the next case, can.
			Assert.Throws<InvalidCastException>(() => typed.ToUniqueId());
			Assert.Equal(id, new Relationship(id, new UniqueId("http://www.w3.org/2005/08/addressing/reply")).ToUniqueId());
		}

		[Fact]
		public void ReceiptInfo_KeepsAddressesTimestampsAndRelations()
		{
			var id = new UniqueId();
			var related = new UniqueId();
			// The To address carries a TypeOfBusinessScenario reference parameter in the transport
			// namespace.
			var to = new EndpointAddress(new Uri("http://127.0.0.1:1/osci"), AddressHeader.CreateAddressHeader("TypeOfBusinessScenario", "http://www.osci.eu/ws/2008/05/transport", "urn:scenario"));
			var info = new ReceiptInfo(id, new MessageTimestamps { Reception = Time }, to, new EndpointAddress("http://127.0.0.1:1/reply"));
			info.AddRelatesTo(related);
			info.From = new EndpointAddress("http://127.0.0.1:1/from");
			info.RequestEcho = new byte[] { 1, 2, 3 };

			var copy = RoundTrip(info);

			// The receipt info's own Id and the MessageId given to the constructor are checked
			// separately.
			Assert.Equal(info.Id, copy.Id);
			Assert.Equal(id, copy.MessageId);
			Assert.Equal(Time, copy.MessageTimestamps.Reception.Value.ToUniversalTime());
			// Mono's EndpointAddress10 writes no reference parameters, so only the address is compared.
			Assert.Equal(to.Uri, copy.To.Uri);
			Assert.Equal("http://127.0.0.1:1/reply", copy.ReplyTo.Uri.ToString());
			Assert.Equal("http://127.0.0.1:1/from", copy.From.Uri.ToString());
			Assert.Equal(related, copy.RelatesTo.Single().Value);
			Assert.Equal(new byte[] { 1, 2, 3 }, copy.RequestEcho);
			// IssuerRole is never set here, and the copy is expected to report MessageBox.
			Assert.Equal(ReceiptIssuerRole.MessageBox, copy.IssuerRole);
		}

		[Fact]
		public void X509TokenContainer_KeepsTokensAndApplications()
		{
			var key = TestCertificates.CreateKey();
			var certificate = TestCertificates.Create("token", key);
			// The first token has one application and is marked validated; the second is a bare
			// certificate.
			var container = new X509TokenContainer(
				new X509TokenInfo(certificate, new X509TokenApplication("body", Time, "vr-1", true)) { IsValidated = true },
				new X509TokenInfo(certificate));
			container.IsValidationCompleted = true;

			var copy = RoundTrip(container);

			Assert.True(copy.IsValidationCompleted);
			// Enumerating the container yields the token infos, in the order they were added.
			Assert.Equal(2, copy.TokenInfo.Count());
			var token = copy.First();
			Assert.Equal(container.First().Id, token.Id);
			Assert.True(token.IsValidated);
			Assert.Equal(certificate.Thumbprint, token.Certificate.Thumbprint);
			var application = token.TokenApplication.Single();
			Assert.Equal("body", application.MessageItemReference);
			Assert.Equal("vr-1", application.ValidateResultReference);
			Assert.Equal(Time, application.TimeInstant.ToUniversalTime());
			Assert.True(application.OcspNoCache);
			// The second token had no application, so its copied list is empty and SingleOrDefault
			// gives null.
			Assert.Null(copy.Last().TokenApplication.SingleOrDefault());
		}

		[Fact]
		public void CompoundResult_KeepsResultsBindingsAndSignature()
		{
			var key = TestCertificates.CreateKey();
			var certificate = TestCertificates.Create("xkms", key);
			var binding = new KeyBinding
			{
				Id = "kb-1",
				Status = new KeyBindingStatus { StatusValue = KeyBindingStatusValue.Invalid, InvalidReasons = new[] { Reason.RevocationStatus }, ValidReasons = new[] { Reason.Signature } },
				ValidityInterval = new ValidityInterval { NotBefore = Time },
				UseForSignature = true,
				UseForExchange = true,
				UseWithApplication = new[] { new KeyApplicationUsage { Application = "urn:ietf:rfc:2459", Identifier = "CN=xkms" } },
				KeyInfo = new KeyInfo()
			};
			binding.KeyInfo.AddClause(new KeyInfoX509Data(certificate));
			// KeyInfo is assigned again after AddClause, and UseForExchange is switched off after
			// the initializer set it; the copy must show the last values written.
			binding.KeyInfo = binding.KeyInfo;
			binding.UseForExchange = false;
			var result = new ValidateResult("vr-1", "http://127.0.0.1/xkms", ResultMajor.Success) { ResultMinor = ResultMinor.Incomplete, RequestId = "req-1", Nonce = new byte[] { 9 } };
			result.AddKeyBinding(binding);
			// The compound result is signed with the given key, and its signature references the
			// result by its id, vr-1.
			var compound = new CompoundResult(new KeyInfoX509Data(certificate), key, new[] { result });

			var copy = RoundTrip(compound);

			var copiedResult = copy.ValidationResults.Single();
			Assert.Equal("vr-1", copiedResult.Id);
			Assert.Equal("http://127.0.0.1/xkms", copiedResult.Service);
			Assert.Equal(ResultMajor.Success, copiedResult.ResultMajor);
			Assert.Equal(ResultMinor.Incomplete, copiedResult.ResultMinor);
			Assert.Equal("req-1", copiedResult.RequestId);
			Assert.Equal(new byte[] { 9 }, copiedResult.Nonce);
			// Only the compound result carries a signature; the single result inside it has none
			// of its own.
			Assert.Null(copiedResult.Signature);
			var copiedBinding = copiedResult.KeyBindings.Single();
			Assert.Equal("kb-1", copiedBinding.Id);
			Assert.Equal(KeyBindingStatusValue.Invalid, copiedBinding.Status.StatusValue);
			Assert.Equal(new[] { Reason.RevocationStatus }, copiedBinding.Status.InvalidReasons);
			Assert.Equal(new[] { Reason.Signature }, copiedBinding.Status.ValidReasons);
			// IndeterminateReasons and NotOnOrAfter were never set, so they stay null rather than
			// becoming empty.
			Assert.Null(copiedBinding.Status.IndeterminateReasons);
			Assert.Equal(Time, copiedBinding.ValidityInterval.NotBefore.Value.ToUniversalTime());
			Assert.Null(copiedBinding.ValidityInterval.NotOnOrAfter);
			Assert.True(copiedBinding.UseForSignature);
			Assert.False(copiedBinding.UseForExchange);
			// UseForEncryption was never set and reads back as false.
			Assert.False(copiedBinding.UseForEncryption);
			Assert.Equal("CN=xkms", copiedBinding.UseWithApplication.Single().Identifier);
			// The certificate is compared by its raw bytes, taken from the first X509 clause of
			// the copied KeyInfo.
			Assert.Equal(certificate.RawData, ((System.Security.Cryptography.X509Certificates.X509Certificate)copiedBinding.KeyInfo.OfType<KeyInfoX509Data>().Single().Certificates[0]).GetRawCertData());
			Assert.Equal("vr-1", copy.Signature.SignedInfo.References.Cast<Reference>().Single().Uri);
		}

		[Fact]
		public void XkmsValues_ParseKnownAndUnknownUris()
		{
			// A known URI gives the shared static instance, while unknown URIs give new values
			// that are equal by value.
			Assert.Same(ResultMajor.Pending, ResultMajor.FromString("http://www.w3.org/2002/03/xkms#Pending"));
			Assert.Equal(ResultMinor.FromString("urn:custom"), ResultMinor.FromString("urn:custom"));
			// Empty and null URIs are both refused with ArgumentException.
			Assert.Throws<ArgumentException>(() => ResultMajor.FromString(""));
			Assert.Throws<ArgumentException>(() => ResultMinor.FromString(null));
			Assert.Same(TypeOfBusinessScenario.Receipt, TypeOfBusinessScenario.FromString("http://www.osci.eu/ws/2008/05/common/urn/messageTypes/Receipt"));
			// An unknown scenario URI is kept as it stands and comes back from ToString.
			Assert.Equal("urn:own", TypeOfBusinessScenario.FromString("urn:own").ToString());
			Assert.Throws<ArgumentException>(() => TypeOfBusinessScenario.FromString(""));
			// An empty id is refused; a null ResultMajor gives ArgumentNullException instead.
			Assert.Throws<ArgumentException>(() => new ValidateResult("", "s", ResultMajor.Success));
			Assert.Throws<ArgumentNullException>(() => new ValidateResult("s", null));
		}

		[Fact]
		public void RequestSecurityTokenResponseCollection_KeepsResponsesElementsAndAttributes()
		{
			var document = new XmlDocument();
			var token = document.CreateElement("t", "Token", "urn:token");
			token.InnerText = "secret";
			var attribute = document.CreateAttribute("x", "mark", "urn:attr");
			attribute.Value = "1";
			var response = new RequestSecurityTokenResponse { Context = "urn:context" };
			response.AddElement(token);
			response.AddAttribute(attribute);
			// The collection supports initializer syntax and enumerates its responses.
			var collection = new RequestSecurityTokenResponseCollection { response };

			var copy = RoundTrip(collection);

			var copied = copy.Single();
			Assert.Equal("urn:context", copied.Context);
			Assert.Equal("secret", copied.Elements.Single().InnerText);
			Assert.Equal("urn:token", copied.Elements.Single().NamespaceURI);
			// The attribute is picked out by local name, since only its presence in the copy is
			// checked and the list may hold others.
			Assert.Equal("1", copied.Attributes.Single(a => a.LocalName == "mark").Value);
		}

		[Fact]
		public void MessageBoxResponse_ReadsPendingItemsOrReason()
		{
			// ItemsPending alone is present, so NoMessageAvailable reads as null.
			var pending = FromXml<MessageBoxResponse>("<MsgBoxResponse MsgBoxRequestID='urn:box:1' xmlns='http://www.osci.eu/ws/2008/05/transport'><ItemsPending>3</ItemsPending></MsgBoxResponse>");
			Assert.Equal("urn:box:1", pending.RequestId);
			Assert.Equal(3, pending.ItemsPending);
			Assert.Null(pending.NoMessageAvailable);

			// A known reason URI becomes the shared MessageBoxReason instance, so reference
			// equality holds.
			var none = FromXml<MessageBoxResponse>("<MsgBoxResponse MsgBoxRequestID='urn:box:2' xmlns='http://www.osci.eu/ws/2008/05/transport'><NoMessageAvailable reason='http://www.osci.eu/ws/2008/05/transport/MsgBox/reasons/NoMatch'/></MsgBoxResponse>");
			Assert.Null(none.ItemsPending);
			Assert.Same(MessageBoxReason.NoMatch, none.NoMessageAvailable);
			// An unknown reason URI is kept through parsing and a further round trip, and comes
			// back from ToString.
			Assert.Equal("urn:unknown", RoundTrip(FromXml<MessageBoxResponse>("<MsgBoxResponse MsgBoxRequestID='urn:box:3' xmlns='http://www.osci.eu/ws/2008/05/transport'><NoMessageAvailable reason='urn:unknown'/></MsgBoxResponse>")).NoMessageAvailable.ToString());
		}

		[Fact]
		public void MessageStatusList_ReadsEveryMessagesAttributes()
		{
			// The first entry fills every field; the second leaves out From, RelatesTo and
			// ObsoleteAfterDate and adds InitialFetchedTime.
			var list = FromXml<MessageStatusList>(
				"<MsgStatusList xmlns='http://www.osci.eu/ws/2008/05/transport' xmlns:wsa='http://www.w3.org/2005/08/addressing'>" +
				"<MsgAttributes><wsa:MessageID>urn:uuid:1</wsa:MessageID><wsa:RelatesTo>urn:uuid:0</wsa:RelatesTo>" +
				"<wsa:From><wsa:Address>http://127.0.0.1/sender</wsa:Address></wsa:From>" +
				"<TypeOfBusinessScenario>http://www.osci.eu/ws/2008/05/common/urn/messageTypes/LetterStyle</TypeOfBusinessScenario>" +
				"<MsgSize>42</MsgSize><ObsoleteAfterDate>2026-12-31</ObsoleteAfterDate><DeliveryTime>2026-12-01T10:30:00Z</DeliveryTime></MsgAttributes>" +
				"<MsgAttributes><wsa:MessageID>urn:uuid:2</wsa:MessageID><TypeOfBusinessScenario>urn:own</TypeOfBusinessScenario><MsgSize>1</MsgSize>" +
				"<DeliveryTime>2026-12-01T10:30:00Z</DeliveryTime><InitialFetchedTime>2026-12-02T10:30:00Z</InitialFetchedTime></MsgAttributes></MsgStatusList>");

			// The first entry is checked after a further round trip; the second is read straight
			// from the parsed list.
			var first = RoundTrip(list).MessageAttributes.First();
			Assert.Equal("urn:uuid:1", first.MessageId.ToString());
			Assert.Equal("urn:uuid:0", first.RelatesTo.Single().Value.ToString());
			Assert.Equal("http://127.0.0.1/sender", first.From.Uri.ToString());
			Assert.Same(TypeOfBusinessScenario.LetterStyle, first.TypeOfBusinessScenario);
			Assert.Equal(42, first.MessageSize);
			// A date-only value is compared with a DateTime that has no time zone kind, without
			// calling ToUniversalTime.
			Assert.Equal(new DateTime(2026, 12, 31), first.ObsoleteAfter);
			Assert.Equal(Time, first.DeliveryTime.ToUniversalTime());
			Assert.Null(first.InitialFetchedTime);
			var second = list.Last();
			Assert.Equal("urn:own", second.TypeOfBusinessScenario.ToString());
			Assert.Null(second.From);
			// A missing From reads as null, but missing RelatesTo elements give an empty sequence.
			Assert.Empty(second.RelatesTo);
			// The fetch time is one day after the shared Time constant.
			Assert.Equal(Time.AddDays(1), second.InitialFetchedTime.Value.ToUniversalTime());
		}
	}
}
