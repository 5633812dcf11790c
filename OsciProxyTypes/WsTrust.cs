// XmlSerializer classes of the WS-Trust 1.3 schema (http://docs.oasis-open.org/ws-sx/ws-trust/200512/),
// in the style that xsd.exe writes: only the types and members this library uses.
using System.Xml;
using System.Xml.Serialization;

namespace Osci.ProxyTypes.WsTrust
{
	[XmlType(Namespace = "http://docs.oasis-open.org/ws-sx/ws-trust/200512/")]
	[XmlRoot("RequestSecurityTokenResponseCollection", Namespace = "http://docs.oasis-open.org/ws-sx/ws-trust/200512/", IsNullable = false)]
	public class RequestSecurityTokenResponseCollectionType
	{
		[XmlElement("RequestSecurityTokenResponse")]
		public RequestSecurityTokenResponseType[] RequestSecurityTokenResponse { get; set; }

		[XmlAnyAttribute]
		public XmlAttribute[] AnyAttr { get; set; }
	}

	[XmlType(Namespace = "http://docs.oasis-open.org/ws-sx/ws-trust/200512/")]
	public class RequestSecurityTokenResponseType
	{
		[XmlAnyElement]
		public XmlElement[] Any { get; set; }

		[XmlAttribute(DataType = "anyURI")]
		public string Context { get; set; }

		[XmlAnyAttribute]
		public XmlAttribute[] AnyAttr { get; set; }
	}
}
