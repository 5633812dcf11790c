/*
 * Read-only view of an OSCI message fetched from a message box. Header-derived properties are
 * passed through from the wrapped OsciRequest that the response mapper filled. The retained SOAP
 * buffer supplies the body text and the input for creating a signed reception receipt.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.ServiceModel.Channels;
using System.Xml;
using Osci.Messaging.OsciTransport;
using Osci.Messaging.WsAddressing;
using Osci.Messaging.Xkms;
using System.ServiceModel;

namespace Osci.MessageTypes
{
  public class ReadonlyOsciRequest
  {
    private readonly OsciRequest _request;
    private readonly MessageBuffer _soapMessage;
    private string _body;

    internal ReadonlyOsciRequest(OsciRequest request, MessageBuffer soap)
    {
      _request = request;
      _soapMessage = soap;
    }

    public UniqueId MessageId
    {
      get { return _request.MessageId; }
    }

    public MessageTimestamps MessageTimestamps
    {
      get { return _request.MessageTimestamps; }
    }

    public DeliveryReceiptDemand DeliveryReceiptDemand
    {
      get { return _request.DeliveryReceiptDemand; }
    }

    public ReceptionReceiptDemand ReceptionReceiptDemand
    {
      get { return _request.ReceptionReceiptDemand; }
    }

    public FetchedNotificationDemand FetchedNotificationDemand
    {
      get { return _request.FetchedNotificationDemand; }
    }

    public X509TokenContainer X509TokenContainer
    {
      get { return _request.X509TokenContainer; }
    }

    public IEnumerable<CompoundResult> XkmsValidationResults
    {
      get { return _request.XkmsValidationResults; }
    }

    public IEnumerable<Relationship> RelatesTo
    {
      get { return _request.RelatesTo; }
    }

    public EndpointAddress ReplyTo
    {
      get { return _request.ReplyTo; }
    }

    public EndpointAddress From
    {
      get { return _request.From; }
    }

    public EndpointAddress FaultTo
    {
      get { return _request.FaultTo; }
    }

    public IEnumerable<MessageHeaderInfo> AdditionalHeaders
    {
      get { return _request.AdditionalHeaders; }
    }

    public string Body
    {
      get
      {
        // A null or empty cached body is recomputed on each access, so an empty or unreadable body
        // is parsed again every time.
        if (String.IsNullOrEmpty(_body))
          InitializeBody();
        return _body;
      }
    }

    public ReceptionReceipt CreateReceptionReceipt(X509Certificate2 signatureCertificate)
    {
      if (signatureCertificate == null)
        throw new ArgumentNullException("signatureCertificate");

      // The certificate must carry its private key, because that key signs the receipt.
      if (!signatureCertificate.HasPrivateKey)
        throw new ArgumentException("Certificate must contain a private key.");

      // The certificate is wrapped in KeyInfoX509Data, and its PrivateKey serves as the signing
      // key.
      return CreateReceptionReceipt(new KeyInfoX509Data(signatureCertificate), signatureCertificate.PrivateKey);
    }

    public ReceptionReceipt CreateReceptionReceipt(KeyInfoX509Data certificateData, AsymmetricAlgorithm signingKey)
    {
      if (certificateData == null)
        throw new ArgumentNullException("certificateData");

      if (signingKey == null)
        throw new ArgumentNullException("signingKey");

      // The receipt is built from the whole buffered SOAP message, together with this message's
      // reception receipt demand, timestamps and RelatesTo values.
      return ReceptionReceiptFactory.CreateReceptionReceipt(
        certificateData,
        signingKey,
        _soapMessage,
        ReceptionReceiptDemand,
        MessageTimestamps,
        RelatesTo
      );
    }

    private void InitializeBody()
    {
      // Each call creates a fresh message from the buffer, so the buffer can be read again later.
      var soapMessage = _soapMessage.CreateMessage();
      if (soapMessage.IsEmpty)
        _body = null;
      else
        using (var bodyReader = soapMessage.GetReaderAtBodyContents())
        {
          try
          {
              // MoveToContent skips to the first element, and ReadOuterXml returns only that
              // element with its children. A body of <a/><b/> therefore gives "<a/>".
              bodyReader.MoveToContent();
              _body = bodyReader.ReadOuterXml();
          }
          catch (XmlException)
          {
              // Malformed body XML yields a null Body instead of an exception.
              _body = null;
          }
        }
      // Only the temporary message is closed, so the buffer stays usable for receipts and later
      // reads.
      soapMessage.Close();
    }
  }
}
