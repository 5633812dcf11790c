/*
 * Tests the messaging layer without a server. Request bodies are serialized through XmlStream and
 * read back as XElement so their names, attributes and children can be checked. XmlStream is shown
 * to copy either a whole serialized document or only the reader's current element.
 * XmlSignatureBuilder is shown to produce an RSA-SHA256 signature over its named streams and to
 * refuse keys of the wrong kind and bad entries. Serialize is the shared helper that turns any
 * body into the element the assertions inspect.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Osci.Messaging.Core;
using Osci.Messaging.OsciTransport;
using Osci.Messaging.Serialization;
using Xunit;

namespace Osci.Tests
{
	public class MessagingTests
	{
		private static readonly XNamespace Osci = "http://www.osci.eu/ws/2008/05/transport";
		private static readonly XNamespace Wsa = "http://www.w3.org/2005/08/addressing";

		/// <summary>
		/// Loads the stream into an element before the using block disposes the stream, so callers
		/// get a tree that no longer depends on it.
		/// </summary>
		private static XElement Serialize(object body)
		{
			using (var stream = XmlStream.CreateFrom(body, true))
				return XElement.Load(stream);
		}

		[Fact]
		public void RequestBodies_SerializeToTheirElementsWithSelectorIdsAndRequestId()
		{
			var id = new UniqueId();
			var fetch = Serialize(new MessageBoxFetchRequestBody(MessageSelector.SelectByMessageId(id, true)));
			Assert.Equal(Osci + "MsgBoxFetchRequest", fetch.Name);
			var selector = fetch.Element(Osci + "MsgSelector");
			Assert.Equal(id.ToString(), (string)selector.Element(Wsa + "MessageID"));
			// Passing true as the selector's second argument shows up as newEntry="true" on the
			// serialized selector.
			Assert.Equal("true", (string)selector.Attribute("newEntry"));

			var related = new UniqueId();
			var list = Serialize(new MessageBoxStatusListRequestBody(5, MessageSelector.SelectByRelatesTo(related)));
			Assert.Equal(Osci + "MsgBoxStatusListRequest", list.Name);
			Assert.Equal("5", (string)list.Attribute("maxListItems"));
			Assert.Equal(related.ToString(), (string)list.Element(Osci + "MsgSelector").Element(Wsa + "RelatesTo"));
			// A null maximum leaves the maxListItems attribute out entirely rather than writing an
			// empty or zero value.
			Assert.Null(Serialize(new MessageBoxStatusListRequestBody(null, null)).Attribute("maxListItems"));

			var next = Serialize(new MessageBoxGetNextRequestBody("urn:box:7", new[] { id, related }));
			Assert.Equal(Osci + "MsgBoxGetNextRequest", next.Name);
			Assert.Equal("urn:box:7", (string)next.Attribute("MsgBoxRequestID"));
			// The LastMsgReceived elements keep the order of the array passed in: id first, then
			// related.
			Assert.Equal(new[] { id.ToString(), related.ToString() }, next.Elements(Osci + "LastMsgReceived").Select(e => (string)e));

			var close = Serialize(new MessageBoxCloseRequestBody("urn:box:7", null));
			Assert.Equal(Osci + "MsgBoxCloseRequest", close.Name);
			Assert.Equal("urn:box:7", (string)close.Attribute("MsgBoxRequestID"));
			// With null as the second argument, the close request has no child elements, only its
			// MsgBoxRequestID attribute.
			Assert.Empty(close.Elements());
		}

		[Fact]
		public void XmlStream_CopiesTheWholeDocument()
		{
			var selector = new MessageSelector();
			// Five hundred ids make a large document, so counting 500 MessageID elements
			// afterwards shows that none were lost while the stream was read.
			for (int i = 0; i < 500; i++)
				selector.AddMessageId(new UniqueId());
			using (var stream = XmlStream.CreateFrom(selector.ConvertToProxyType(), false))
			{
				var text = new StreamReader(stream).ReadToEnd();
				Assert.StartsWith("<?xml", text);
				Assert.Equal(500, XElement.Parse(text).Elements(Wsa + "MessageID").Count());
			}

			var reader = XmlReader.Create(new StringReader("<a><b>x</b><c/></a>"));
			reader.MoveToContent();
			// MoveToContent lands on a and Read steps to b, so the stream is made from the b
			// element alone.
			reader.Read();
			using (var stream = XmlStream.CreateFrom(reader))
				Assert.Equal("<b>x</b>", new StreamReader(stream).ReadToEnd());
			// The reader is left on c, the sibling after the copied element, so a caller can keep
			// reading where the copy stopped.
			Assert.Equal("c", reader.LocalName);
		}

		[Fact]
		public void XmlSignatureBuilder_SignsEachStreamWithRsaSha256()
		{
			var key = TestCertificates.CreateKey();
			var certificate = TestCertificates.Create("signer", key);
			byte[] first = Encoding.UTF8.GetBytes("<body>first</body>"), second = Encoding.UTF8.GetBytes("<info>second</info>");
			var builder = new XmlSignatureBuilder { { "body", new MemoryStream(first) }, { "info", new MemoryStream(second) } };

			// Each entry added under a name becomes a Reference whose Uri is that name, in the
			// order the entries were added.
			Signature signature = builder.CreateSignature(new KeyInfoX509Data(certificate), key);

			Assert.Equal("http://www.w3.org/2001/04/xmldsig-more#rsa-sha256", signature.SignedInfo.SignatureMethod);
			var references = signature.SignedInfo.References.Cast<Reference>().ToArray();
			Assert.Equal(new[] { "body", "info" }, references.Select(r => r.Uri));
			Assert.All(references, r => Assert.Equal("http://www.w3.org/2001/04/xmlenc#sha256", r.DigestMethod));
			using (var sha = SHA256.Create())
			{
				// Each DigestValue is the SHA-256 of the raw bytes given, so the streams are
				// hashed as they are, with no transform.
				Assert.Equal(sha.ComputeHash(first), references[0].DigestValue);
				Assert.Equal(sha.ComputeHash(second), references[1].DigestValue);
			}

			var canonical = TestCertificates.CanonicalSignedInfo(signature);
			var publicKey = (RSACryptoServiceProvider)certificate.PublicKey.Key;
			Assert.True(publicKey.VerifyData(canonical, "SHA256", signature.SignatureValue));
			// Flipping the low bit of one byte at index Length / 2 (index 300 for 600 bytes) must
			// make verification fail, which shows the signature covers the canonical SignedInfo
			// bytes.
			canonical[canonical.Length / 2] ^= 1;
			Assert.False(publicKey.VerifyData(canonical, "SHA256", signature.SignatureValue));
		}

		[Fact]
		public void XmlSignatureBuilder_RefusesOtherKeys()
		{
			var data = new KeyInfoX509Data(TestCertificates.Create("signer", TestCertificates.CreateKey()));
			var builder = new XmlSignatureBuilder { { "body", new MemoryStream(new byte[1]) } };
			// An RSA key from a provider type other than the 24 that TestCertificates.CreateKey
			// uses is refused, and so is any DSA key.
			Assert.Throws<ArgumentException>(() => builder.CreateSignature(data, new RSACryptoServiceProvider(1024, new CspParameters(1))));
			Assert.Throws<ArgumentException>(() => builder.CreateSignature(data, new DSACryptoServiceProvider()));
			// An empty name and a null stream are both refused when they are added, before any
			// signature is built.
			Assert.Throws<ArgumentException>(() => builder.Add("", new MemoryStream()));
			Assert.Throws<ArgumentNullException>(() => builder.Add("x", null));
		}
	}
}
