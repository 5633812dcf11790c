/*
 * Tests EndpointLocator against the WSDL that the shared ServerFixture serves, and tests the
 * configurator classes against WCF endpoints and credentials built by hand. The locator is
 * expected to list services, ports and endpoints in document order, whether it reads from a URL or
 * from a local file. A port is then selected in one of three ways: by a port object from the same
 * locator, by a service and port name, or by a port name alone when that name is unique. Each
 * configurator is applied to a plain endpoint or credentials object, and the test reads the
 * changed value back.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Security.Tokens;
using Osci.Configuration;
using Osci.MessageTypes;
using Osci.Messaging.OsciTransport;
using Xunit;

namespace Osci.Tests
{
	/// <summary>
	/// Classes in the "server" collection share the injected ServerFixture, and xunit runs their
	/// tests one after another.
	/// </summary>
	[Collection("server")]
	public class EndpointTests
	{
		private readonly ServerFixture _fixture;

		public EndpointTests(ServerFixture fixture)
		{
			_fixture = fixture;
		}

		[Fact]
		public void EndpointLocator_ReadsServicesPortsAndEndpointsFromUrlAndFile()
		{
			// The WSDL is saved to a temporary file so that the same assertions run for both kinds
			// of source; the finally block removes the file.
			var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wsdl");
			File.WriteAllText(file, new WebClient().DownloadString(_fixture.Server.WsdlUri));
			try
			{
				foreach (var locator in new[] { new EndpointLocator(_fixture.Server.WsdlUri), new EndpointLocator(file) })
				{
					Assert.Equal(new[] { "OSCIService", "OSCIMirrorService" }, locator.Services.Select(s => s.Name));
					// OSCIPort appears in both services, which is why selecting it by name alone
					// is refused as ambiguous further down.
					Assert.Equal(new[] { "OSCIPort", "ScenarioPort", "OSCIPort" }, locator.Ports.Select(p => p.Name));
					Assert.Equal(new[] { "OSCIService/OSCIPort", "OSCIService/ScenarioPort", "OSCIMirrorService/OSCIPort" }, locator.Endpoints.Select(e => e.Service + "/" + e.Port));
					// A new locator starts with no endpoint selected.
					Assert.Null(locator.SelectedEndpoint);
				}
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void EndpointLocator_SelectsAPortInThreeWaysAndRefusesUnknownOrAmbiguousOnes()
		{
			var locator = new EndpointLocator(_fixture.Server.WsdlUri);
			// The last port belongs to OSCIMirrorService, so selecting by port object picks the
			// service that owns that exact port.
			locator.UsePort(locator.Ports.Last());
			Assert.Equal("OSCIMirrorService", locator.SelectedEndpoint.Service);
			locator.UsePort("OSCIService", "OSCIPort");
			Assert.Equal("OSCIService", locator.SelectedEndpoint.Service);
			// ScenarioPort exists in only one service, so its name alone is enough to select it.
			locator.UsePort("ScenarioPort");
			Assert.Equal("ScenarioPort", locator.SelectedEndpoint.Port);

			Assert.Equal("Ambiguous port name.", Assert.Throws<ArgumentException>(() => locator.UsePort("OSCIPort")).Message);
			Assert.Equal("Unknown port.", Assert.Throws<ArgumentException>(() => locator.UsePort("OSCIService", "None")).Message);
			Assert.Equal("Unknown port.", Assert.Throws<ArgumentException>(() => locator.UsePort("None")).Message);
			// This port has the same name and WSDL as the others but comes from another locator
			// instance, and it is expected to be refused.
			var foreign = new EndpointLocator(_fixture.Server.WsdlUri).Ports.First();
			Assert.Throws<ArgumentException>(() => locator.UsePort(foreign));
			// A request built from a locator that has no selected endpoint is refused.
			Assert.Throws<ArgumentException>(() => new OsciRequest(new EndpointLocator(_fixture.Server.WsdlUri)));
		}

		[Fact]
		public void EndpointLocator_FindsNoScenarioUnderMono()
		{
			// Mono's WsdlImporter ignores the port's wsa:EndpointReference, so the ScenarioPort's
			// TypeOfBusinessScenario reference parameter is not seen and no scenario can be chosen.
			var locator = new EndpointLocator(_fixture.Server.WsdlUri);
			Assert.Empty(locator.TypeOfBusinessScenarios);
			Assert.Equal("Unknown type of business scenario.", Assert.Throws<ArgumentException>(() => locator.UseTypeOfBusinessScenario(TypeOfBusinessScenario.LetterStyle.ToString())).Message);
			// An empty scenario name is refused with ArgumentException, and a null scenario object
			// with ArgumentNullException.
			Assert.Throws<ArgumentException>(() => locator.UseTypeOfBusinessScenario(""));
			Assert.Throws<ArgumentNullException>(() => locator.UseTypeOfBusinessScenario((TypeOfBusinessScenario)null));
		}

		[Fact]
		public void Configurators_ChangeTheEndpointAndCredentials()
		{
			var transport = new HttpTransportBindingElement();
			var endpoint = new ServiceEndpoint(new ContractDescription("C"), new CustomBinding(new TextMessageEncodingBindingElement(), transport), new EndpointAddress("http://127.0.0.1:1/"));
			// The configurator changes the transport element that is already inside the endpoint's
			// binding, so the same transport instance shows the new limit.
			new MaxReceivedMessageSizeConfigurator(4096).Configure(endpoint);
			Assert.Equal(4096, transport.MaxReceivedMessageSize);
			// A limit of zero is refused when the configurator is constructed.
			Assert.Throws<ArgumentException>(() => new MaxReceivedMessageSizeConfigurator(0));

			var credentials = new ClientCredentials();
			new UserNamePasswordConfigurator("user", "secret").Configure(credentials);
			Assert.Equal("user", credentials.UserName.UserName);
			Assert.Equal("secret", credentials.UserName.Password);
			var certificate = TestCertificates.Create("service", TestCertificates.CreateKey());
			new ServiceCertificateConfigurator(certificate).Configure(credentials);
			Assert.Same(certificate, credentials.ServiceCertificate.DefaultCertificate);

			var issued = new IssuedSecurityTokenParameters { IssuerAddress = new EndpointAddress("http://127.0.0.1:1/sts") };
			// The cast further down expects this to produce a SymmetricSecurityBindingElement
			// whose protection token parameters are the issued-token parameters.
			var security = SecurityBindingElement.CreateIssuedTokenBindingElement(issued);
			var stsEndpoint = new ServiceEndpoint(new ContractDescription("C"), new CustomBinding(security, new HttpTransportBindingElement()), new EndpointAddress("http://127.0.0.1:1/"));
			var identity = EndpointIdentity.CreateDnsIdentity("sts.test");
			new StsEndpointIdentityConfigurator(identity).Configure(stsEndpoint);
			var configured = (IssuedSecurityTokenParameters)((SymmetricSecurityBindingElement)((CustomBinding)stsEndpoint.Binding).Elements[0]).ProtectionTokenParameters;
			// The identity is attached to the issuer address, while the issuer URI stays the same.
			Assert.Same(identity, configured.IssuerAddress.Identity);
			Assert.Equal("http://127.0.0.1:1/sts", configured.IssuerAddress.Uri.ToString());
		}
	}
}
