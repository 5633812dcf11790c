/*
 * Creates a signed ReceptionReceipt. ReceiptInfoFactory first builds the receipt info from the
 * buffered message. Then a single XML signature is built over both the message body contents and
 * the serialized receipt info, and the receipt info and signature are wrapped together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using Osci.MessageMapping;
using Osci.Messaging.Core;
using Osci.Messaging.OsciTransport;
using Osci.Messaging.Serialization;
using Osci.Messaging.WsAddressing;

namespace Osci.MessageTypes
{
	internal static class ReceptionReceiptFactory
	{
		public static ReceptionReceipt CreateReceptionReceipt(KeyInfoX509Data certificateData,
															  AsymmetricAlgorithm signingKey,
															  MessageBuffer soapMessage,
															  ReceptionReceiptDemand receiptDemand,
															  MessageTimestamps timestamps,
															  IEnumerable<Relationship> relatesTo)
		{
			if (soapMessage == null)
			{
				throw new ArgumentNullException("soapMessage");
			}
			var receiptInfo = ReceiptInfoFactory.CreateReceiptInfo(soapMessage, receiptDemand, timestamps, relatesTo);
			// A new message is created from the buffer to read the body, since a WCF Message can
			// only be read once.
			using (XmlReader body = soapMessage.CreateMessage().GetReaderAtBodyContents())
			{
				Signature signature = CreateSignature(certificateData, signingKey, body, receiptInfo);
				return new ReceptionReceipt(receiptInfo, signature);
			}
		}

		private static Signature CreateSignature(KeyInfoX509Data certificateData, AsymmetricAlgorithm signingKey,
										XmlReader body, ReceiptInfo receiptInfo)
		{
			using (Stream bodyStream = XmlStream.CreateFrom(body))
			{
				using (Stream receiptStream = XmlStream.CreateFrom(MessagingTypeConverter.ConvertToProxyType(receiptInfo), true))
				{
					var signatureBuilder = new XmlSignatureBuilder();
					// The body is referenced under the fixed id "body" and the receipt info under
					// its own Id, so the one signature covers both parts.
					signatureBuilder.Add("body", bodyStream);
					signatureBuilder.Add(receiptInfo.Id, receiptStream);
					return signatureBuilder.CreateSignature(certificateData, signingKey);
				}
			}
		}
	}
}
