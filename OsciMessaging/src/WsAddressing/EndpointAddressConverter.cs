/*
 * Converts between WCF's EndpointAddress and the generated WS-Addressing EndpointReferenceType by
 * passing XML through a MemoryStream. One type's XmlSerializer writes the XML, the stream is
 * rewound, and the other type's XmlSerializer reads it back. EndpointAddress10, the WS-Addressing
 * 1.0 serializable form of an EndpointAddress, is the bridge in both directions. A null input
 * gives a null output, and new serializers are built on every call.
 */
namespace Osci.Messaging.WsAddressing
{
    using System;
    using System.IO;
    using System.ServiceModel;
    using System.Xml.Serialization;
    using WsAddressingProxy = Osci.ProxyTypes.WsAddressing;

    internal static class EndpointAddressConverter
    {
        public static WsAddressingProxy.EndpointReferenceType ToEndpointReferenceType(EndpointAddress endpointAddress)
        {
            if (endpointAddress == null)
            {
                return null;
            }

            // The WS-Addressing 1.0 form is what XmlSerializer can write, so the EndpointAddress
            // is wrapped first.
            EndpointAddress10 ea10 = EndpointAddress10.FromEndpointAddress(endpointAddress);

            using (Stream stream = new MemoryStream())
            {
                var formatter = new XmlSerializer(typeof(EndpointAddress10));
#pragma warning disable 436
                // Type conflict with WebHttpBehavior: System.ServiceModel.EndpointAddress10 -> System.ServiceModel.EndpointAddress10
                formatter.Serialize(stream, ea10);
#pragma warning restore 436

                // Rewinds so the second serializer reads the XML just written from the start.
                stream.Position = 0;

                var formatter2 = new XmlSerializer(typeof(WsAddressingProxy.EndpointReferenceType));
                return (WsAddressingProxy.EndpointReferenceType)formatter2.Deserialize(stream);
            }
        }

        public static EndpointAddress FromEndpointReferenceType(WsAddressingProxy.EndpointReferenceType endpointReference)
        {
            if (endpointReference == null)
            {
                return null;
            }

            using (Stream stream = new MemoryStream())
            {
                var formatter = new XmlSerializer(typeof(WsAddressingProxy.EndpointReferenceType));
                formatter.Serialize(stream, endpointReference);

                // Rewinds for the same reason as in ToEndpointReferenceType.
                stream.Position = 0;

                var formatter2 = new XmlSerializer(typeof(EndpointAddress10));
                var ea10 = (EndpointAddress10)formatter2.Deserialize(stream);
                // Converts the WS-Addressing 1.0 form back into an EndpointAddress.
                return ea10.ToEndpointAddress();
            }
        }
    }
}
