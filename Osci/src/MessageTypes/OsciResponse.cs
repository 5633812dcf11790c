using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using Osci.MessageChannel;
using Osci.MessageMapping;
using Osci.Messaging;
using Osci.Messaging.OsciTransport;
using Osci.Messaging.Serialization;
using Osci.Messaging.WsAddressing;
using Osci.Messaging.WsTrust;
using Osci.Messaging.Xkms;

namespace Osci.MessageTypes
{
	/// <summary>
	/// Encapsulates a peek at the OsciResponse.
	/// </summary>
	public class OsciResponse : OsciResponseBase
	{
		#region Fields

		/// <summary>
		/// The collection attribute fills this list with one entry per CompoundResult header found
		/// in the response.
		/// </summary>
		[OsciMessageHeader(Name = "CompoundResult", Namespace = "http://www.w3.org/2002/03/xkms#", IsCollection = true)]
		private readonly List<CompoundResult> _xkmsResults = new List<CompoundResult>();

		#endregion

		internal OsciResponse()
		{}

		#region Properties

		/// <summary>
		/// Gets or sets the one-time token as a <see cref="RequestSecurityTokenResponseCollection"/>.
		/// </summary>
		[OsciMessageHeader(Name = "RequestSecurityTokenResponseCollection", Namespace = "http://docs.oasis-open.org/ws-sx/ws-trust/200512/")]
		public RequestSecurityTokenResponseCollection OneTimeToken
		{
			get; internal set;
		}

		/// <summary>
		/// Gets or sets the DeliveryReceipt as a <see cref="DeliveryReceipt"/>.
		/// </summary>
		[OsciMessageHeader(Name = "DeliveryReceipt", Namespace = "http://www.osci.eu/ws/2008/05/transport")]
		public DeliveryReceipt DeliveryReceipt
		{
			get; internal set;
		}
		
		/// <summary>
		/// Gets or sets the ReceptionReceiptDemand as <see cref="ReceptionReceiptDemand"/> instance.
		/// </summary>
		[OsciMessageHeader(Name = "ReceptionReceiptDemand", Namespace = "http://www.osci.eu/ws/2008/05/transport")]
		public ReceptionReceiptDemand ReceptionReceiptDemand
		{
			get; internal set;
		}

		/// <summary>
		/// Gets or sets the X509 token container as <see cref="X509TokenContainer"/> instance.
		/// </summary>
		[OsciMessageHeader(Name = "X509TokenContainer", Namespace = "http://www.osci.eu/ws/2008/05/transport")]
		public X509TokenContainer X509TokenContainer
		{
			get; internal set;
		}

		/// <summary>
		/// Gets a list of XKMS validation results as <see cref="CompoundResult"/> instances.
		/// </summary>
		public IEnumerable<CompoundResult> XkmsValidationResults
		{
			get { return _xkmsResults; }
		}

		/// <summary>
		/// Gets the SOAP addressing endpoint.
		/// </summary>
		[WsAddressingMessageHeader]
		public Uri To
		{
			get; internal set;
		}

		/// <summary>
		/// Gets the SOAP addressing ReplyTo endpoint as <see cref="EndpointAddress"/>.
		/// </summary>
		[WsAddressingMessageHeader]
		public EndpointAddress ReplyTo
		{
			get; internal set;
		}

		/// <summary>
		/// Gets the SOAP addressing relatesTo reference.
		/// </summary>
		[WsAddressingMessageHeader]
		public Relationship RelatesTo
		{
			get; internal set;
		}

		#endregion

		/// <summary>
		/// Gets the content from the SOAP message body as <see cref="XmlReader"/> instance.
		/// </summary>
		/// <returns>The SOAP message body as <see cref="XmlReader"/> instance.</returns>
		public XmlReader GetContent()
		{
			// The caller owns the returned reader and should dispose it; the result may be null
			// when the message has no body.
			return GetSoapMessageBodyReader();
		}

		/// <summary>
		/// Gets the content from the SOAP message body as <see cref="Stream"/> instance.
		/// </summary>
		/// <returns>The SOAP message body as <see cref="Stream"/> instance.</returns>
		public Stream GetContentAsStream()
		{
			// The reader is disposed when this method returns, so the returned stream must already
			// hold its own copy of the body.
			using (XmlReader reader = GetContent())
			{
				return reader == null ? null : XmlStream.CreateFrom(reader);
			}
		}

		/// <summary>
		/// Creates an OSCI receipt with the specified certificate and the default signing key.
		/// </summary>
		/// <param name="signatureCertificate">A X.509 certificate.</param>
		/// <returns>A receipt message as <see cref="ReceptionReceipt"/> instance.</returns>
		public ReceptionReceipt CreateReceptionReceipt(X509Certificate2 signatureCertificate)
		{
			if (signatureCertificate == null)
			{
				throw new ArgumentNullException("signatureCertificate");
			}
			// A certificate without a private key cannot sign the receipt, so it is rejected here,
			// before any receipt data is built.
			if (!signatureCertificate.HasPrivateKey)
			{
				throw new ArgumentException("Certificate must contain a private key.");
			}
			return CreateReceptionReceipt(new KeyInfoX509Data(signatureCertificate), signatureCertificate.PrivateKey);
		}

		/// <summary>
		/// Creates an OSCI receipt with the specified X.509 certificate data and signing key.
		/// </summary>
		/// <param name="certificateData">The X.509 certificate data for creating the XML signature.</param>
		/// <param name="signingKey">An instance of a subclass of <see cref="AsymmetricAlgorithm"/>
		/// that is used to sign the receipt.</param>
		/// <returns>A receipt message as <see cref="ReceptionReceipt"/> instance.</returns>
		public ReceptionReceipt CreateReceptionReceipt(KeyInfoX509Data certificateData, AsymmetricAlgorithm signingKey)
		{
			if (certificateData == null)
			{
				throw new ArgumentNullException("certificateData");
			}
			if (signingKey == null)
			{
				throw new ArgumentNullException("signingKey");
			}
			// Timestamps are passed as null, so the factory creates fresh ones; RelatesTo is
			// wrapped in a one-element array and may itself be null.
			return ReceptionReceiptFactory.CreateReceptionReceipt(certificateData, signingKey, SoapMessage,
																  ReceptionReceiptDemand, null, new[] {RelatesTo});
		}

		#region common and chosen implementation

		/// <summary>
		/// Gets the SOAP action that is used for this message response type.
		/// </summary>
		protected override string SoapAction
		{
			get { return @"http://www.osci.eu/ws/2008/05/transport/urn/messageTypes/OSCIResponse"; }
		}

		#endregion
	}
}
