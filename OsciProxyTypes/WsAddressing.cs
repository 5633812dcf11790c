// XmlSerializer classes of the WS-Addressing 1.0 schema (http://www.w3.org/2005/08/addressing),
// in the style that xsd.exe writes: only the types and members this library uses.
using System.Xml;
using System.Xml.Serialization;

namespace Osci.ProxyTypes.WsAddressing
{
	[XmlType(Namespace = "http://www.w3.org/2005/08/addressing")]
	public class AttributedURIType
	{
		[XmlText(DataType = "anyURI")]
		public string Value { get; set; }

		/// <summary>
		/// Attributes that no member maps are collected here when reading and written back out on
		/// serialization.
		/// </summary>
		[XmlAnyAttribute]
		public XmlAttribute[] AnyAttr { get; set; }
	}

	[XmlType(Namespace = "http://www.w3.org/2005/08/addressing")]
	[XmlRoot("RelatesTo", Namespace = "http://www.w3.org/2005/08/addressing", IsNullable = false)]
	public class RelatesToType
	{
		/// <summary>
		/// Left out when null; WS-Addressing then treats the relation as a reply.
		/// </summary>
		[XmlAttribute(DataType = "anyURI")]
		public string RelationshipType { get; set; }

		[XmlText(DataType = "anyURI")]
		public string Value { get; set; }
	}

	[XmlType(Namespace = "http://www.w3.org/2005/08/addressing")]
	[XmlRoot("EndpointReference", Namespace = "http://www.w3.org/2005/08/addressing", IsNullable = false)]
	public class EndpointReferenceType
	{
		/// <summary>
		/// Address, ReferenceParameters and Metadata take the WS-Addressing namespace of this type
		/// and are omitted when null.
		/// </summary>
		public AttributedURIType Address { get; set; }

		public ReferenceParametersType ReferenceParameters { get; set; }

		public MetadataType Metadata { get; set; }

		/// <summary>
		/// Child elements that match no member are gathered here as raw elements.
		/// </summary>
		[XmlAnyElement]
		public XmlElement[] Any { get; set; }
	}

	[XmlType(Namespace = "http://www.w3.org/2005/08/addressing")]
	public class ReferenceParametersType
	{
		/// <summary>
		/// Every child is kept as a raw element; none is mapped to a class.
		/// </summary>
		[XmlAnyElement]
		public XmlElement[] Any { get; set; }
	}

	[XmlType(Namespace = "http://www.w3.org/2005/08/addressing")]
	public class MetadataType
	{
		[XmlAnyElement]
		public XmlElement[] Any { get; set; }
	}
}
