using System.Security.Cryptography.Xml;
using System.Xml;
using Osci.Messaging.Core;
using Osci.ProxyTypes.OsciTransport;
using Signature = System.Security.Cryptography.Xml.Signature;

namespace Osci.Messaging.OsciTransport
{
    /// <summary>
    /// Represents the delivery receipt that is returned to the sender of certain OSCI 2.0 messages.
    /// </summary>
    public class DeliveryReceipt : FacadeType<DeliveryReceiptType>
    {
        /// <summary>
        /// Both fields are filled on first access and then reused, so later changes to Inner are
        /// not reflected.
        /// </summary>
        private ReceiptInfo _receiptInfo;
        private Signature _signature;

        internal DeliveryReceipt()
        {
        }

        /// <summary>
        /// Gets the receipt info element.
        /// </summary>
        public ReceiptInfo ReceiptInfo
        {
            get
            {
                if (_receiptInfo == null)
                {
                    // A null result leaves the field null, and the conversion runs again on the
                    // next access.
                    _receiptInfo = (ReceiptInfo)MessagingTypeConverter.ConvertToFacadeType(Inner.ReceiptInfo);
                }

                return _receiptInfo;
            }
        }

        /// <summary>
        /// Get the signature element.
        /// </summary>
        public Signature Signature
        {
            get
            {
                if (_signature == null)
                {
                    XmlElement signatureElement = Inner.Signature;
                    // Without a signature element the property stays null and is re-checked on
                    // every access.
                    if (signatureElement != null)
                    {
                        var signature = new Signature();
                        // LoadXml throws a CryptographicException when the element is not a valid
                        // XML signature; the field is set only once it has loaded.
                        signature.LoadXml(signatureElement);
                        _signature = signature;
                    }
                }

                return _signature;
            }
        }
    }
}
