using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace Osci.Tests
{
	/// <summary>
	/// The OSCI stand-in, started in-process on a free port for the tests of one collection.
	/// </summary>
	public class ServerFixture : IDisposable
	{
		public static readonly XNamespace Soap = "http://www.w3.org/2003/05/soap-envelope";
		public static readonly XNamespace Wsa = "http://www.w3.org/2005/08/addressing";
		public static readonly XNamespace OsciNs = "http://www.osci.eu/ws/2008/05/transport";

		public readonly OsciServer.OsciServer Server = new OsciServer.OsciServer();

		public ServerFixture()
		{
			Server.Start(0);
		}

		public EndpointLocator Locate()
		{
			var locator = new EndpointLocator(Server.WsdlUri);
			locator.UsePort("OSCIService", "OSCIPort");
			return locator;
		}

		/// <summary>The envelope the stand-in stored last.</summary>
		public XDocument LastStored
		{
			get { return Server.Messages.Last(); }
		}

		public static Stream Content(string xml)
		{
			return new MemoryStream(Encoding.UTF8.GetBytes(xml));
		}

		public void Dispose()
		{
			Server.Stop();
		}
	}

	[CollectionDefinition("server")]
	public class ServerCollection : ICollectionFixture<ServerFixture>
	{
	}
}
