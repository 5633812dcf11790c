// The Osci library's example: OsciClient.exe WSDL-ADDRESS sends an OSCI request, lists and fetches
// it from the message box, signs a reception receipt and closes the box.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.ServiceModel;
using System.Text;
using Osci;
using Osci.MessageTypes;
using Osci.Messaging.OsciTransport;

namespace OsciClient
{
	public static class Program
	{
		/// <summary>
		/// Run without an argument, reading args[0] throws IndexOutOfRangeException.
		/// </summary>
		public static void Main(string[] args)
		{
			var locator = new EndpointLocator(args[0]);
			// Prints every endpoint as Service/Port before the OSCIService/OSCIPort pair is
			// chosen.
			Console.WriteLine("Endpoints: " + string.Join(", ", locator.Endpoints.Select(e => e.Service + "/" + e.Port)));
			locator.UsePort("OSCIService", "OSCIPort");

			// The obsolete-after date is 30 days from the start of the current local day.
			var request = new OsciRequest(locator)
			{
				MessageTimestamps = new MessageTimestamps(DateTime.Today.AddDays(30)),
				DeliveryReceiptDemand = new DeliveryReceiptDemand(),
				ReceptionReceiptDemand = new ReceptionReceiptDemand(new EndpointAddress("http://127.0.0.1/receipts"), false, true)
			};
			var content = new MemoryStream(Encoding.UTF8.GetBytes("<Letter xmlns='urn:example'><Text>Hello OSCI</Text></Letter>"));
			var response = request.Send(content);
			// The id the response relates to selects the message in the list, the fetch and the
			// second list below.
			var sent = response.RelatesTo.Value;
			Console.WriteLine("Sent {0}; response {1}", sent, response.MessageId);
			Console.WriteLine("Delivery receipt for {0}, delivered {1}", response.DeliveryReceipt.ReceiptInfo.MessageId, response.DeliveryReceipt.ReceiptInfo.MessageTimestamps.Delivery);
			// Disposing the reader also closes the content stream it wraps.
			using (var reader = new StreamReader(response.GetContentAsStream()))
				Console.WriteLine("Response content: " + reader.ReadToEnd());

			var list = new MessageBoxStatusListRequest(locator) { MessageSelector = MessageSelector.SelectByMessageId(sent) }.Send();
			foreach (var entry in list.StatusList)
				Console.WriteLine("Listed {0}: {1} bytes, delivered {2}, scenario {3}", entry.MessageId, entry.MessageSize, entry.DeliveryTime, entry.TypeOfBusinessScenario);

			var fetch = new MessageBoxFetchRequest(locator) { MessageSelector = MessageSelector.SelectByMessageId(sent) }.Send();
			var fetched = fetch.GetFetchedMessage();
			Console.WriteLine("Fetched {0} (box {1}, {2} pending): {3}", fetched.MessageId, fetch.RequestId, fetch.ItemsPending, fetched.Body);

			// One 2048-bit RSA key pair serves both the certificate and the receipt signature.
			var key = new RSACryptoServiceProvider(2048, new CspParameters(24));
			var receipt = fetched.CreateReceptionReceipt(new KeyInfoX509Data(CreateCertificate(key)), key);
			Console.WriteLine("Reception receipt for {0}, received {1}, echo {2} bytes, signed with {3}",
				receipt.ReceiptInfo.MessageId, receipt.ReceiptInfo.MessageTimestamps.Reception, receipt.ReceiptInfo.RequestEcho.Length, receipt.Signature.SignedInfo.SignatureMethod);

			// The collection initializer calls Add with the fetched id before Send runs.
			new MessageBoxCloseRequest(locator, fetch.RequestId) { fetched.MessageId }.Send();
			var after = new MessageBoxStatusListRequest(locator) { MessageSelector = MessageSelector.SelectByMessageId(sent) }.Send();
			// StatusList is counted with LINQ and printed next to NoMessageAvailable.
			Console.WriteLine("Closed box {0}; the box now lists {1} message(s) with that id ({2})", fetch.RequestId, after.StatusList.Count(), after.NoMessageAvailable);
		}

		/// <summary>
		/// The certificate is self-signed: issuer and subject carry the same name, and it is signed
		/// with the subject's own key.
		/// </summary>
		private static X509Certificate2 CreateCertificate(RSA key)
		{
			// A version 3 certificate. Its serial is the 16 bytes of a new GUID, and it is valid
			// from one day before now, in UTC, to 30 days after.
			var builder = new Mono.Security.X509.X509CertificateBuilder(3)
			{
				SerialNumber = Guid.NewGuid().ToByteArray(),
				IssuerName = "CN=OSCI example recipient",
				SubjectName = "CN=OSCI example recipient",
				NotBefore = DateTime.UtcNow.AddDays(-1),
				NotAfter = DateTime.UtcNow.AddDays(30),
				SubjectPublicKey = key,
				Hash = "SHA256"
			};
			// The certificate loaded from the signed bytes holds only the public key. The private
			// key reaches CreateReceptionReceipt separately.
			return new X509Certificate2(builder.Sign(key));
		}
	}
}
