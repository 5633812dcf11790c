/*
 * Exposes a ReceptionReceiptType proxy's receipt info and XML signature as a ReceiptInfo facade
 * and a Signature object. The public constructor writes both into Inner through private setters.
 * The getters build these objects from Inner on first read and cache them in fields, so later
 * direct changes to Inner are not reflected.
 */
using System;
using System.Security.Cryptography.Xml;
using Osci.Messaging.Core;
using Osci.ProxyTypes.OsciTransport;

namespace Osci.Messaging.OsciTransport
{
    public class ReceptionReceipt : FacadeType<ReceptionReceiptType>
    {
        private ReceiptInfo _receiptInfo;
        private Signature _signature;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReceptionReceipt"/> class.
        /// </summary>
        public ReceptionReceipt(ReceiptInfo info, Signature signature)
        {
            if (info == null)
                throw new ArgumentNullException("info");
            if (signature == null)
                throw new ArgumentNullException("signature");

            ReceiptInfo = info;
            Signature = signature;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReceptionReceipt"/> class 
        /// (used by the MessagingTypeConverter)
        /// </summary>
        internal ReceptionReceipt() { }

        /// <summary>
        /// Gets the receipt info.
        /// </summary>
        public ReceiptInfo ReceiptInfo
        {
            get
            {
                if (_receiptInfo == null)
                    _receiptInfo = (ReceiptInfo)CreateInstance(typeof(ReceiptInfo), Inner.ReceiptInfo);

                return _receiptInfo;
            }
            private set
            {
                _receiptInfo = value;
                // Only the constructor calls this setter, after its null check, so value.Inner can
                // be read here without a null test.
                Inner.ReceiptInfo = value.Inner;
            }
        }

        /// <summary>
        /// Gets the digital signature.
        /// </summary>
        public Signature Signature
        {
            get
            {
                if (_signature == null)
                {
                    System.Xml.XmlElement signatureElement = Inner.Signature;
                    // Without a signature element nothing is cached, so the getter returns null
                    // and tries to load again on the next read.
                    if (signatureElement != null)
                    {
                        var signature = new Signature();
                        signature.LoadXml(signatureElement);
                        _signature = signature;
                    }
                }

                return _signature;
            }
            private set
            {
                _signature = value;
                // GetXml turns the signature into the XmlElement that the proxy stores.
                Inner.Signature = value == null ? null : value.GetXml();
            }
        }
    }
}
