/*
 * Tests how WS-SecurityPolicy 1.2 protection assertions become PolicyProtectionRequirements. The
 * constructor edits the running server's WSDL to attach a binding policy. Import then runs a
 * WsdlImporter from WsdlImporterFactory over that WSDL, and the tests inspect the requirements it
 * fills. Other tests call the claims preprocessor on a hand-made policy, combine requirements for
 * several scopes with Union, switch the importer off through app settings, and check argument
 * validation. The server fixture is used only to fetch the WSDL.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Xml;
using Osci.Dispatch;
using Osci.WsSecurityPolicy;
using Xunit;

namespace Osci.Tests
{
	[Collection("server")]
	public class PolicyTests
	{
		/// <summary>
		/// Replaces the opening wsdl:types tag, so it ends with that same tag to keep the document
		/// whole. It signs the body and the MsgTimeStamps header, and encrypts every header in
		/// urn:secret whatever its name.
		/// </summary>
		private const string Policies = @"
  <wsp:Policy wsu:Id='BindingPolicy'><wsp:ExactlyOne><wsp:All>
    <sp:SignedParts><sp:Body/><sp:Header Name='MsgTimeStamps' Namespace='http://www.osci.eu/ws/2008/05/transport'/></sp:SignedParts>
    <sp:EncryptedParts><sp:Header Namespace='urn:secret'/></sp:EncryptedParts>
  </wsp:All></wsp:ExactlyOne></wsp:Policy>
  <wsdl:types>";

		private readonly MetadataSet _metadata;

		public PolicyTests(ServerFixture fixture)
		{
			// Three text replacements: declare the wsp, sp and wsu prefixes on the root, insert
			// the policy, and add a PolicyReference next to UsingAddressing so that element's
			// parent refers to BindingPolicy. Each replacement needs the exact text the server
			// emits; string.Replace changes nothing when the text is absent, so the policy would
			// then not be attached.
			var wsdl = new WebClient().DownloadString(fixture.Server.WsdlUri)
				.Replace("<wsdl:definitions", "<wsdl:definitions xmlns:wsp='http://schemas.xmlsoap.org/ws/2004/09/policy' xmlns:sp='http://docs.oasis-open.org/ws-sx/ws-securitypolicy/200702' xmlns:wsu='http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd'")
				.Replace("<wsdl:types>", Policies)
				.Replace("<wsaw:UsingAddressing wsdl:required=\"true\"/>", "<wsaw:UsingAddressing wsdl:required=\"true\"/><wsp:PolicyReference URI='#BindingPolicy'/>");
			var document = new XmlDocument();
			document.LoadXml(wsdl);
			// The edited text is read as a service description and wrapped in a MetadataSet once
			// per test-class instance, so each Import works from the same metadata.
			_metadata = new MetadataSet(new[] { MetadataSection.CreateFromServiceDescription(System.Web.Services.Description.ServiceDescription.Read(new XmlNodeReader(document))) });
		}

		/// <summary>
		/// Each call builds a fresh requirements collection and importer, so results from one
		/// Import never carry into the next. The importer is handed back so callers can read its
		/// Errors.
		/// </summary>
		private PolicyProtectionRequirementsCollection Import(out WsdlImporter importer)
		{
			var requirements = new PolicyProtectionRequirementsCollection();
			importer = WsdlImporterFactory.CreateWsdlImporter(_metadata, requirements);
			importer.ImportAllEndpoints();
			return requirements;
		}

		private static MessageHeaderInfo Header(string name, string ns)
		{
			return MessageHeader.CreateHeader(name, ns, "");
		}

		[Fact]
		public void WsSecurityPolicy12_FillsTheGlobalProtectionRequirements()
		{
			WsdlImporter importer;
			var requirements = Import(out importer);

			var global = requirements.GetGlobalProtectionRequirements();
			Assert.True(global.MustSignBody);
			Assert.False(global.MustEncryptBody);
			Assert.True(global.IsSignatureRequired(Header("MsgTimeStamps", "http://www.osci.eu/ws/2008/05/transport")));
			// DeliveryReceiptDemand shares the namespace but is not named in SignedParts, so it
			// needs no signature: a SignedParts header with a Name matches that name only.
			Assert.False(global.IsSignatureRequired(Header("DeliveryReceiptDemand", "http://www.osci.eu/ws/2008/05/transport")));
			// The EncryptedParts header gives only a Namespace, so any header name in urn:secret
			// must be encrypted.
			Assert.True(global.IsEncryptionRequired(Header("Anything", "urn:secret")));

			// Mono's PolicyConversionContext throws NotImplementedException for operation and
			// message assertions, so only the binding's (global) policy is read; Mono records
			// that as a warning.
			Assert.All(importer.Errors, e => Assert.True(e.IsWarning && e.Message.Contains("not implemented"), e.Message));
		}

		/// <summary>
		/// A minimal conversion context that returns the given elements as the binding's assertions
		/// and null for the operation, message and fault scopes. It lets the preprocessor run
		/// without importing a WSDL.
		/// </summary>
		private class BindingContext : PolicyConversionContext
		{
			private readonly PolicyAssertionCollection _assertions;

			public BindingContext(XmlElement[] assertions) : base(new ServiceEndpoint(new ContractDescription("C")))
			{
				_assertions = new PolicyAssertionCollection(assertions);
			}

			public override BindingElementCollection BindingElements { get { return new BindingElementCollection(); } }
			public override PolicyAssertionCollection GetBindingAssertions() { return _assertions; }
			public override PolicyAssertionCollection GetOperationBindingAssertions(OperationDescription operation) { return null; }
			public override PolicyAssertionCollection GetMessageBindingAssertions(MessageDescription message) { return null; }
			public override PolicyAssertionCollection GetFaultBindingAssertions(FaultDescription fault) { return null; }
		}

		[Fact]
		public void WsSecurityPolicy12Claims_MoveIntoTheirOwnTokensTemplate()
		{
			// The format slot gives each Claims its own Dialect, so after the run each template
			// can be matched to the token it came from.
			const string token = "<sp:IssuedToken><wst:Claims Dialect='urn:{0}'/><sp:RequestSecurityTokenTemplate/></sp:IssuedToken>";
			var document = new XmlDocument();
			document.LoadXml("<wsp:Policy xmlns:wsp='http://schemas.xmlsoap.org/ws/2004/09/policy' xmlns:sp='http://docs.oasis-open.org/ws-sx/ws-securitypolicy/200702' xmlns:wst='http://docs.oasis-open.org/ws-sx/ws-trust/200512'>" +
				"<sp:SupportingTokens>" + string.Format(token, "a") + "</sp:SupportingTokens>" +
				"<sp:EndorsingSupportingTokens>" + string.Format(token, "b") + string.Format(token, "c") + "</sp:EndorsingSupportingTokens></wsp:Policy>");

			// The assertions handed over are the two supporting-token elements, live nodes of the
			// document, so changes the preprocessor makes show up in the document.
			new WsSecurityPolicy12ClaimsImportPreprocessor().ImportPolicy(new WsdlImporter(new MetadataSet()), new BindingContext(document.DocumentElement.ChildNodes.OfType<XmlElement>().ToArray()));

			var templates = document.GetElementsByTagName("RequestSecurityTokenTemplate", "http://docs.oasis-open.org/ws-sx/ws-securitypolicy/200702").OfType<XmlElement>();
			// Each template's first child is now the Claims of its own token, in document order a,
			// b, c.
			Assert.Equal(new[] { "urn:a", "urn:b", "urn:c" }, templates.Select(t => ((XmlElement)t.SelectSingleNode("*")).GetAttribute("Dialect")));
			// There are still three Claims in all, so each was moved into its template rather than
			// copied.
			Assert.Equal(3, document.GetElementsByTagName("Claims", "http://docs.oasis-open.org/ws-sx/ws-trust/200512").Count);
		}

		[Fact]
		public void PolicyProtectionRequirements_UnionAnswersForEveryScope()
		{
			var global = new PolicyProtectionRequirements();
			global.SetBodyProtection(PolicyProtectionLevel.Sign);
			var operation = new PolicyProtectionRequirements();
			operation.AddProtectedPart(PolicyProtectionLevel.Encrypt, "urn:secret");
			var message = new PolicyProtectionRequirements();
			message.AddProtectedPart(PolicyProtectionLevel.Sign, "To", "http://www.w3.org/2005/08/addressing");

			// The scopes are passed most specific first: message, operation, then global.
			var union = PolicyProtectionRequirements.Union(message, operation, global);
			Assert.True(union.MustSignBody);
			Assert.False(union.MustEncryptBody);
			Assert.True(union.IsSignatureRequired(Header("To", "http://www.w3.org/2005/08/addressing")));
			Assert.False(union.IsSignatureRequired(Header("From", "http://www.w3.org/2005/08/addressing")));
			Assert.True(union.IsEncryptionRequired(Header("Any", "urn:secret")));
			// Setting body encryption on the operation after the union was built changes the
			// union's answer, so Union consults its parts when asked rather than copying them. The
			// parts themselves are left unchanged.
			operation.SetBodyProtection(PolicyProtectionLevel.Encrypt);
			Assert.True(union.MustEncryptBody);
			Assert.False(message.MustSignBody);
		}

		[Fact]
		public void WsSecurityPolicy12_ImporterIsSwitchedOffByAppSettings()
		{
			const string key = "Osci2StarterKit.UseWsSecurityPolicy12ProtectionAssertionsImporter";
			NameValueCollection settings = ConfigurationManager.AppSettings;
			// AppSettings is read-only at run time, so clearing the non-public IsReadOnly flag
			// through reflection lets the test write the switch. The finally block removes the key
			// so later tests see the default.
			var readOnly = typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.NonPublic | BindingFlags.Instance);
			readOnly.SetValue(settings, false, null);
			try
			{
				// "False" turns the importer off, so the binding policy adds no body signature. A
				// value such as "yes" leaves it on.
				settings[key] = "False";
				WsdlImporter importer;
				Assert.False(Import(out importer).GetGlobalProtectionRequirements().MustSignBody);
				settings[key] = "yes";
				Assert.True(Import(out importer).GetGlobalProtectionRequirements().MustSignBody);
			}
			finally
			{
				settings.Remove(key);
			}
		}

		[Fact]
		public void PolicyProtectionRequirements_RefuseEmptyNames()
		{
			var requirements = new PolicyProtectionRequirements();
			Assert.Throws<ArgumentException>(() => requirements.AddProtectedPart(PolicyProtectionLevel.Sign, "", "urn:x"));
			Assert.Throws<ArgumentException>(() => requirements.AddProtectedPart(PolicyProtectionLevel.Encrypt, "Name", ""));
			// The two-argument overload with a null name is refused as well, with
			// ArgumentException rather than ArgumentNullException.
			Assert.Throws<ArgumentException>(() => requirements.AddProtectedPart(PolicyProtectionLevel.Sign, null));
		}
	}
}
