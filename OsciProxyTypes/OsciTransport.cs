// XmlSerializer classes of the OSCI Transport 2 schema (http://www.osci.eu/ws/2008/05/transport),
// in the style that xsd.exe writes: only the types and members this library uses.
using System;
using System.Xml;
using System.Xml.Serialization;
using Osci.ProxyTypes.WsAddressing;

namespace Osci.ProxyTypes.OsciTransport
{
	/// <summary>
	/// Each URI is a const because the attribute arguments below must be compile-time constants.
	/// The class is internal, so only this assembly sees it.
	/// </summary>
	internal static class Ns
	{
		public const string Osci = "http://www.osci.eu/ws/2008/05/transport";
		public const string WsAddressing = "http://www.w3.org/2005/08/addressing";
		public const string XmlDsig = "http://www.w3.org/2000/09/xmldsig#";
		public const string WsSecurityUtility = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
	}

	/// <summary>
	/// XmlRoot names no element, so the root element takes the class name, MsgSelector, in the OSCI
	/// namespace.
	/// </summary>
	[XmlType(AnonymousType = true, Namespace = Ns.Osci)]
	[XmlRoot(Namespace = Ns.Osci, IsNullable = false)]
	public class MsgSelector
	{
		/// <summary>
		/// Each array item is written as its own wsa:MessageID sibling, with no wrapping element; a
		/// null array writes none.
		/// </summary>
		[XmlElement("MessageID", Namespace = Ns.WsAddressing)]
		public AttributedURIType[] MessageID { get; set; }

		[XmlElement("RelatesTo", Namespace = Ns.WsAddressing)]
		public RelatesToType[] RelatesTo { get; set; }

		public DateTime MsgBoxEntryTimeFrom { get; set; }

		/// <summary>
		/// XmlSerializer writes MsgBoxEntryTimeFrom only when this flag is true, and sets the flag
		/// when reading finds the element. Every Specified member below pairs with its value in the
		/// same way.
		/// </summary>
		[XmlIgnore]
		public bool MsgBoxEntryTimeFromSpecified { get; set; }

		public DateTime MsgBoxEntryTimeTo { get; set; }

		[XmlIgnore]
		public bool MsgBoxEntryTimeToSpecified { get; set; }

		/// <summary>
		/// Extension is typed object, so a value is written with an xsi:type. Content the
		/// serializer cannot map is read back as an array of XmlNode.
		/// </summary>
		public object Extension { get; set; }

		/// <summary>
		/// An unqualified attribute. With newEntrySpecified false it is left out, so false and
		/// absent stay distinct.
		/// </summary>
		[XmlAttribute]
		public bool newEntry { get; set; }

		[XmlIgnore]
		public bool newEntrySpecified { get; set; }
	}

	[XmlType(Namespace = Ns.Osci)]
	[XmlRoot("MsgBoxResponse", Namespace = Ns.Osci, IsNullable = false)]
	public class MsgBoxResponseType
	{
		/// <summary>
		/// A choice of two elements. The runtime type of Item picks the name: a string gives
		/// ItemsPending, and a MsgBoxResponseTypeNoMessageAvailable gives NoMessageAvailable.
		/// Reading fills Item the same way, so callers test its type. The count stays text because
		/// XmlSerializer maps nonNegativeInteger to string, so a pending count of "3" must be
		/// parsed.
		/// </summary>
		[XmlElement("ItemsPending", typeof(string), DataType = "nonNegativeInteger")]
		[XmlElement("NoMessageAvailable", typeof(MsgBoxResponseTypeNoMessageAvailable))]
		public object Item { get; set; }

		/// <summary>
		/// Left out when null.
		/// </summary>
		[XmlAttribute(DataType = "anyURI")]
		public string MsgBoxRequestID { get; set; }
	}

	[XmlType(AnonymousType = true, Namespace = Ns.Osci)]
	public class MsgBoxResponseTypeNoMessageAvailable
	{
		[XmlAttribute(DataType = "anyURI")]
		public string reason { get; set; }
	}

	[XmlType(Namespace = Ns.Osci)]
	[XmlRoot("MsgStatusList", Namespace = Ns.Osci, IsNullable = false)]
	public class MsgStatusListType
	{
		/// <summary>
		/// Each MsgAttributes child describes one listed message; there is no wrapping element.
		/// </summary>
		[XmlElement("MsgAttributes")]
		public MsgAttributeListType[] MsgAttributes { get; set; }
	}

	[XmlType(Namespace = Ns.Osci)]
	public class MsgAttributeListType
	{
		/// <summary>
		/// Unlike MsgSelector, each entry carries a single MessageID.
		/// </summary>
		[XmlElement(Namespace = Ns.WsAddressing)]
		public AttributedURIType MessageID { get; set; }

		[XmlElement("RelatesTo", Namespace = Ns.WsAddressing)]
		public RelatesToType[] RelatesTo { get; set; }

		[XmlElement(Namespace = Ns.WsAddressing)]
		public EndpointReferenceType From { get; set; }

		public TypeOfBusinessScenarioType TypeOfBusinessScenario { get; set; }

		/// <summary>
		/// MsgSize and DeliveryTime have no Specified flag, so they are always written. A missing
		/// element reads as 0 or DateTime.MinValue.
		/// </summary>
		public int MsgSize { get; set; }

		/// <summary>
		/// DataType date keeps only the calendar day: the time part is not written, and reading
		/// gives midnight.
		/// </summary>
		[XmlElement(DataType = "date")]
		public DateTime ObsoleteAfterDate { get; set; }

		[XmlIgnore]
		public bool ObsoleteAfterDateSpecified { get; set; }

		public DateTime DeliveryTime { get; set; }

		public DateTime InitialFetchedTime { get; set; }

		[XmlIgnore]
		public bool InitialFetchedTimeSpecified { get; set; }
	}

	[XmlType(Namespace = Ns.Osci)]
	public class TypeOfBusinessScenarioType
	{
		/// <summary>
		/// XmlText makes the URI the element's text, with no child elements.
		/// </summary>
		[XmlText(DataType = "anyURI")]
		public string Value { get; set; }
	}

	[XmlType(Namespace = Ns.Osci)]
	[XmlRoot("MsgTimeStamps", Namespace = Ns.Osci, IsNullable = false)]
	public class MsgTimeStampsType
	{
		/// <summary>
		/// Date-only like ObsoleteAfterDate; the other three stamps are full dateTime values, each
		/// optional through its own flag.
		/// </summary>
		[XmlElement(DataType = "date")]
		public DateTime ObsoleteAfter { get; set; }

		[XmlIgnore]
		public bool ObsoleteAfterSpecified { get; set; }

		public DateTime Delivery { get; set; }

		[XmlIgnore]
		public bool DeliverySpecified { get; set; }

		public DateTime InitialFetch { get; set; }

		[XmlIgnore]
		public bool InitialFetchSpecified { get; set; }

		public DateTime Reception { get; set; }

		[XmlIgnore]
		public bool ReceptionSpecified { get; set; }
	}

	[XmlType(Namespace = Ns.Osci)]
	[XmlRoot("DeliveryReceiptDemand", Namespace = Ns.Osci, IsNullable = false)]
	public class DeliveryReceiptDemandType
	{
		[XmlElement(Namespace = Ns.WsAddressing)]
		public EndpointReferenceType ReplyTo { get; set; }

		/// <summary>
		/// Neither bool attribute has a Specified flag, so both are always written, as "true" or
		/// "false".
		/// </summary>
		[XmlAttribute]
		public bool qualTSPForReceipt { get; set; }

		[XmlAttribute]
		public bool echoRequest { get; set; }
	}

	[XmlType(Namespace = Ns.Osci)]
	[XmlRoot("ReceptionReceiptDemand", Namespace = Ns.Osci, IsNullable = false)]
	public class ReceptionReceiptDemandType
	{
		[XmlElement(Namespace = Ns.WsAddressing)]
		public EndpointReferenceType ReplyTo { get; set; }

		/// <summary>
		/// Always written, as in DeliveryReceiptDemandType.
		/// </summary>
		[XmlAttribute]
		public bool qualTSPForReceipt { get; set; }

		[XmlAttribute]
		public bool echoRequest { get; set; }
	}

	[XmlType(Namespace = Ns.Osci)]
	[XmlRoot("FetchedNotificationDemand", Namespace = Ns.Osci, IsNullable = false)]
	public class FetchedNotificationDemandType
	{
		/// <summary>
		/// A null ReplyTo leaves the demand as an empty element.
		/// </summary>
		[XmlElement(Namespace = Ns.WsAddressing)]
		public EndpointReferenceType ReplyTo { get; set; }
	}

	[XmlType(Namespace = Ns.Osci)]
	[XmlRoot("ReceiptInfo", Namespace = Ns.Osci, IsNullable = false)]
	public class ReceiptInfoType
	{
		[XmlElement(Namespace = Ns.WsAddressing)]
		public AttributedURIType MessageID { get; set; }

		public MsgTimeStampsType MsgTimeStamps { get; set; }

		[XmlElement("RelatesTo", Namespace = Ns.WsAddressing)]
		public RelatesToType[] RelatesTo { get; set; }

		/// <summary>
		/// To names no namespace, so it is an OSCI-namespace element, while From and ReplyTo are
		/// WS-Addressing elements. Its children still use the WS-Addressing namespace of
		/// EndpointReferenceType.
		/// </summary>
		public EndpointReferenceType To { get; set; }

		[XmlElement(Namespace = Ns.WsAddressing)]
		public EndpointReferenceType From { get; set; }

		[XmlElement(Namespace = Ns.WsAddressing)]
		public EndpointReferenceType ReplyTo { get; set; }

		/// <summary>
		/// The bytes are written as Base64 text; null leaves the element out.
		/// </summary>
		[XmlElement(DataType = "base64Binary")]
		public byte[] RequestEcho { get; set; }

		/// <summary>
		/// The Qualified form puts Id in the WS-Security utility namespace, with a prefix, rather
		/// than unprefixed. Null leaves it out.
		/// </summary>
		[XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = Ns.WsSecurityUtility)]
		public string Id { get; set; }

		/// <summary>
		/// Always written, as the role URI of the value. A new ReceiptInfoType holds MsgBox, the
		/// zero value. Reading a URI not listed in the enum throws InvalidOperationException.
		/// </summary>
		[XmlAttribute]
		public ReceiptInfoTypeReceiptIssuerRole ReceiptIssuerRole { get; set; }
	}

	[XmlType(AnonymousType = true, Namespace = Ns.Osci)]
	public enum ReceiptInfoTypeReceiptIssuerRole
	{
		[XmlEnum("http://www.osci.eu/ws/2008/05/transport/role/MsgBox")]
		MsgBox,

		[XmlEnum("http://www.osci.eu/ws/2008/05/transport/role/Recipient")]
		Recipient,
	}

	/// <summary>
	/// Same members as ReceptionReceiptType; only the root element name differs.
	/// </summary>
	[XmlType(Namespace = Ns.Osci)]
	[XmlRoot("DeliveryReceipt", Namespace = Ns.Osci, IsNullable = false)]
	public class DeliveryReceiptType
	{
		public ReceiptInfoType ReceiptInfo { get; set; }

		/// <summary>
		/// The xmldsig Signature element is kept as a raw XmlElement, not mapped to classes.
		/// </summary>
		[XmlElement(Namespace = Ns.XmlDsig)]
		public XmlElement Signature { get; set; }
	}

	[XmlType(Namespace = Ns.Osci)]
	[XmlRoot("ReceptionReceipt", Namespace = Ns.Osci, IsNullable = false)]
	public class ReceptionReceiptType
	{
		public ReceiptInfoType ReceiptInfo { get; set; }

		[XmlElement(Namespace = Ns.XmlDsig)]
		public XmlElement Signature { get; set; }
	}

	[XmlType(Namespace = Ns.Osci)]
	[XmlRoot("X509TokenContainer", Namespace = Ns.Osci, IsNullable = false)]
	public class X509TokenContainerType
	{
		[XmlElement("X509TokenInfo")]
		public X509TokenInfo[] X509TokenInfo { get; set; }

		/// <summary>
		/// Always written, like validated below.
		/// </summary>
		[XmlAttribute]
		public bool validateCompleted { get; set; }
	}

	[XmlType(AnonymousType = true, Namespace = Ns.Osci)]
	public class X509TokenInfo
	{
		/// <summary>
		/// The xmldsig X509Data element is kept raw.
		/// </summary>
		[XmlElement(Namespace = Ns.XmlDsig)]
		public XmlElement X509Data { get; set; }

		[XmlElement("TokenApplication")]
		public X509TokenInfoTokenApplication[] TokenApplication { get; set; }

		[XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = Ns.WsSecurityUtility)]
		public string Id { get; set; }

		[XmlAttribute]
		public bool validated { get; set; }
	}

	[XmlType(AnonymousType = true, Namespace = Ns.Osci)]
	public class X509TokenInfoTokenApplication
	{
		/// <summary>
		/// TimeInstant is a full dateTime and always written, while MsgItemRef is left out when
		/// null.
		/// </summary>
		public DateTime TimeInstant { get; set; }

		public string MsgItemRef { get; set; }

		/// <summary>
		/// Written only when ocspNoCacheSpecified is true; validateResultRef below is left out when
		/// null.
		/// </summary>
		[XmlAttribute]
		public bool ocspNoCache { get; set; }

		[XmlIgnore]
		public bool ocspNoCacheSpecified { get; set; }

		[XmlAttribute]
		public string validateResultRef { get; set; }
	}
}
