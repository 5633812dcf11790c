/*
 * Builds the ReceiptInfo for a received SOAP message. The public entry supplies default timestamps
 * and decides whether an echo is wanted. The private overload then reads MessageID, To with its
 * reference parameters, ReplyTo and From from a fresh copy of the buffered message. It stamps the
 * reception time and, on request, embeds the whole serialized message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Osci.MessageChannel;
using Osci.Messaging.OsciTransport;
using Osci.Messaging.WsAddressing;

namespace Osci.MessageTypes
{
	internal static class ReceiptInfoFactory
	{
		public static ReceiptInfo CreateReceiptInfo(MessageBuffer soapMessage, ReceptionReceiptDemand receiptDemand,
													MessageTimestamps timestamps, IEnumerable<Relationship> relatesTo)
		{
			return CreateReceiptInfo(soapMessage, timestamps ?? new MessageTimestamps(), relatesTo,
									 IsEchoRequested(receiptDemand));
		}

		private static bool IsEchoRequested(ReceptionReceiptDemand receiptDemand)
		{
			// A null demand counts as no echo requested.
			return receiptDemand != null && receiptDemand.RequireEchoRequest;
		}

		private static ReceiptInfo CreateReceiptInfo(MessageBuffer messageToReceipt, MessageTimestamps timestamps,
													 IEnumerable<Relationship> relatesTo, bool isEchoRequested)
		{
			Message message = messageToReceipt.CreateMessage();
			var receipt = new ReceiptInfo(message.Headers.MessageId, timestamps, GetTo(message), message.Headers.ReplyTo);
			// the timestamp is set here, because some messages might not be Osci messages and therefore don't have
			// a MessageReception element with the reception time in there
			receipt.MessageTimestamps.Reception = DateTime.UtcNow;
			if (relatesTo != null)
			{
				receipt.AddRelatesTo(relatesTo);
			}
			receipt.From = message.Headers.From;
			if (isEchoRequested)
			{
				receipt.RequestEcho = CreateEcho(messageToReceipt);
			}
			return receipt;
		}

		private static EndpointAddress GetTo(Message messageToReceipt)
		{
			Uri address = messageToReceipt.Headers.To;
			// Only headers marked as reference parameters are carried into the To endpoint address
			// of the receipt.
			IEnumerable<AddressHeader> addressHeaders = AddressHeaderConverter.ToAddressHeaders(messageToReceipt.Headers, h => h.IsReferenceParameter);
			return new EndpointAddress(address, addressHeaders.ToArray());
		}

		private static byte[] CreateEcho(MessageBuffer messageToReceipt)
		{
			byte[] echo;
			// WriteMessage serializes the buffered message into a new byte array, which becomes
			// the echo stored in the receipt.
			messageToReceipt.WriteMessage(out echo);
			return echo;
		}
	}
}
