using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Mono.Security.X509;

namespace Osci.Tests
{
	/// <summary>
	/// Self-signed certificates made for a test, with an RSA key of the PROV_RSA_AES provider type
	/// (24) that XmlSignatureBuilder asks for.
	/// </summary>
	public static class TestCertificates
	{
		public static RSACryptoServiceProvider CreateKey()
		{
			return new RSACryptoServiceProvider(1024, new CspParameters(24));
		}

		public static X509Certificate2 Create(string subject, RSACryptoServiceProvider key)
		{
			var builder = new X509CertificateBuilder(3)
			{
				SerialNumber = Guid.NewGuid().ToByteArray(),
				IssuerName = "CN=" + subject,
				SubjectName = "CN=" + subject,
				NotBefore = DateTime.UtcNow.AddDays(-1),
				NotAfter = DateTime.UtcNow.AddDays(1),
				SubjectPublicKey = key,
				Hash = "SHA256"
			};
			return new X509Certificate2(builder.Sign(key));
		}

		/// <summary>The canonical SignedInfo of a signature, the bytes its SignatureValue signs.</summary>
		public static byte[] CanonicalSignedInfo(System.Security.Cryptography.Xml.Signature signature)
		{
			var signedInfo = new System.Xml.XmlDocument { PreserveWhitespace = true };
			signedInfo.LoadXml(signature.SignedInfo.GetXml().OuterXml);
			var c14n = new System.Security.Cryptography.Xml.XmlDsigC14NWithCommentsTransform();
			c14n.LoadInput(signedInfo);
			return ((System.IO.MemoryStream)c14n.GetOutput(typeof(System.IO.Stream))).ToArray();
		}
	}
}
