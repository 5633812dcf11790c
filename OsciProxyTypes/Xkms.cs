// XmlSerializer classes of the XKMS 2.0 schema (http://www.w3.org/2002/03/xkms#), in the style
// that xsd.exe writes: only the types and members this library uses.
using System;
using System.Xml;
using System.Xml.Serialization;

namespace Osci.ProxyTypes.Xkms
{
	/// <summary>
	/// Has the same name as the OSCI Ns class, but lives in another namespace, so the two do not
	/// clash.
	/// </summary>
	internal static class Ns
	{
		public const string Xkms = "http://www.w3.org/2002/03/xkms#";
		public const string XmlDsig = "http://www.w3.org/2000/09/xmldsig#";
	}

	/// <summary>
	/// Abstract, so only subclasses are created. XmlSerializer writes these base members before
	/// those of the subclass.
	/// </summary>
	[XmlType(Namespace = Ns.Xkms)]
	public abstract class MessageAbstractType
	{
		/// <summary>
		/// Each ds:Signature child stays a raw element.
		/// </summary>
		[XmlElement("Signature", Namespace = Ns.XmlDsig)]
		public XmlElement[] Signature { get; set; }

		[XmlElement("MessageExtension")]
		public XmlElement[] MessageExtension { get; set; }

		public OpaqueClientDataType OpaqueClientData { get; set; }

		[XmlAttribute(DataType = "ID")]
		public string Id { get; set; }

		[XmlAttribute(DataType = "anyURI")]
		public string Service { get; set; }

		/// <summary>
		/// Written as a Base64 attribute; null leaves it out.
		/// </summary>
		[XmlAttribute(DataType = "base64Binary")]
		public byte[] Nonce { get; set; }
	}

	[XmlType(Namespace = Ns.Xkms)]
	public class OpaqueClientDataType
	{
		[XmlElement("OpaqueData", DataType = "base64Binary")]
		public byte[][] OpaqueData { get; set; }
	}

	/// <summary>
	/// XmlInclude lets a member typed ResultType hold a ValidateResultType or CompoundResultType,
	/// which are then written with an xsi:type.
	/// </summary>
	[XmlType(Namespace = Ns.Xkms)]
	[XmlInclude(typeof(ValidateResultType))]
	[XmlInclude(typeof(CompoundResultType))]
	public class ResultType : MessageAbstractType
	{
		/// <summary>
		/// An XKMS-namespace element whose Base64 text is read into SignatureValueType.Value.
		/// </summary>
		[XmlElement(Namespace = Ns.Xkms)]
		public SignatureValueType RequestSignatureValue { get; set; }

		/// <summary>
		/// ResultMajor and ResultMinor are URI attributes, left out when null.
		/// </summary>
		[XmlAttribute(DataType = "anyURI")]
		public string ResultMajor { get; set; }

		[XmlAttribute(DataType = "anyURI")]
		public string ResultMinor { get; set; }

		[XmlAttribute(DataType = "NCName")]
		public string RequestId { get; set; }
	}

	[XmlType(Namespace = Ns.XmlDsig)]
	public class SignatureValueType
	{
		[XmlText(DataType = "base64Binary")]
		public byte[] Value { get; set; }
	}

	[XmlType(Namespace = Ns.Xkms)]
	[XmlRoot("CompoundResult", Namespace = Ns.Xkms, IsNullable = false)]
	public class CompoundResultType : ResultType
	{
		/// <summary>
		/// Only ValidateResult children are read into Items, each as a ValidateResultType. Other
		/// child elements are skipped as unknown.
		/// </summary>
		[XmlElement("ValidateResult", typeof(ValidateResultType))]
		public ResultType[] Items { get; set; }
	}

	[XmlType(Namespace = Ns.Xkms)]
	[XmlRoot("ValidateResult", Namespace = Ns.Xkms, IsNullable = false)]
	public class ValidateResultType : ResultType
	{
		[XmlElement("KeyBinding")]
		public KeyBindingType[] KeyBinding { get; set; }
	}

	[XmlType(Namespace = Ns.Xkms)]
	public class KeyBindingType
	{
		[XmlElement(Namespace = Ns.XmlDsig)]
		public XmlElement KeyInfo { get; set; }

		/// <summary>
		/// Each KeyUsage element's text is one of the three URIs of KeyUsageEnum. A URI not listed
		/// there throws when read.
		/// </summary>
		[XmlElement("KeyUsage")]
		public KeyUsageEnum[] KeyUsage { get; set; }

		[XmlElement("UseKeyWith")]
		public UseKeyWithType[] UseKeyWith { get; set; }

		public ValidityIntervalType ValidityInterval { get; set; }

		public StatusType Status { get; set; }

		[XmlAttribute(DataType = "ID")]
		public string Id { get; set; }
	}

	[XmlType(Namespace = Ns.Xkms)]
	public enum KeyUsageEnum
	{
		[XmlEnum("http://www.w3.org/2002/03/xkms#Encryption")]
		Encryption,

		[XmlEnum("http://www.w3.org/2002/03/xkms#Signature")]
		Signature,

		[XmlEnum("http://www.w3.org/2002/03/xkms#Exchange")]
		Exchange,
	}

	[XmlType(Namespace = Ns.Xkms)]
	public class UseKeyWithType
	{
		[XmlAttribute(DataType = "anyURI")]
		public string Application { get; set; }

		[XmlAttribute]
		public string Identifier { get; set; }
	}

	[XmlType(Namespace = Ns.Xkms)]
	public class ValidityIntervalType
	{
		/// <summary>
		/// Both bounds are optional, each written only with its Specified flag set.
		/// </summary>
		[XmlAttribute]
		public DateTime NotBefore { get; set; }

		[XmlIgnore]
		public bool NotBeforeSpecified { get; set; }

		[XmlAttribute]
		public DateTime NotOnOrAfter { get; set; }

		[XmlIgnore]
		public bool NotOnOrAfterSpecified { get; set; }
	}

	[XmlType(Namespace = Ns.Xkms)]
	public class StatusType
	{
		/// <summary>
		/// Each reason list is written as repeated elements holding URIs; a null array writes none.
		/// </summary>
		[XmlElement("ValidReason", DataType = "anyURI")]
		public string[] ValidReason { get; set; }

		[XmlElement("IndeterminateReason", DataType = "anyURI")]
		public string[] IndeterminateReason { get; set; }

		[XmlElement("InvalidReason", DataType = "anyURI")]
		public string[] InvalidReason { get; set; }

		/// <summary>
		/// Always written. A new StatusType holds Valid, the enum's zero member.
		/// </summary>
		[XmlAttribute]
		public KeyBindingEnum StatusValue { get; set; }
	}

	[XmlType(Namespace = Ns.Xkms)]
	public enum KeyBindingEnum
	{
		[XmlEnum("http://www.w3.org/2002/03/xkms#Valid")]
		Valid,

		[XmlEnum("http://www.w3.org/2002/03/xkms#Invalid")]
		Invalid,

		[XmlEnum("http://www.w3.org/2002/03/xkms#Indeterminate")]
		Indeterminate,
	}
}
