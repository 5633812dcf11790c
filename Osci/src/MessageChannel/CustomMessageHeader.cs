using System.Linq;
using System.ServiceModel.Channels;
using System.Xml;
using Osci.Messaging.Serialization;

namespace Osci.MessageChannel
{
    /// <summary>
    /// Class representing a concrete, named SOAP header.
    /// </summary>
    class CustomMessageHeader: MessageHeader
    {
        /// <summary>
        /// Creates a new <see cref="CustomMessageHeader" />.
        /// </summary>
        /// <param name="name">
        /// The header's local name.
        /// </param>
        /// <param name="namespace">
        /// The header's namespace.
        /// </param>
        /// <param name="xmlSerializable">
        /// An object that can be serialized by the XmlSerializer class.
        /// </param>
        public CustomMessageHeader(string name, string @namespace, object xmlSerializable)
        {
            this._name = name;
            this._namespace = @namespace;

            // With a null value, the header is written as an empty element with no attributes.
            if (xmlSerializable != null)
            {
                // The XML declaration is left out; the serializer's xsi and xsd namespace
                // declarations stay among the copied root attributes.
                using (var reader = XmlStream.CreateReaderFrom(xmlSerializable, omitXmlDeclaration: true))
                {
                    this._xml = new XmlDocument();
                    this._xml.LoadXml(reader.ReadToEnd());
                }
            }
        }


        protected override void OnWriteStartHeader(XmlDictionaryWriter writer, MessageVersion messageVersion)
        {
            writer.WriteStartElement(_name, _namespace);

            // The attributes are copied here because OnWriteHeaderContents writes only inner XML,
            // which would otherwise lose them.
            if (_xml != null)
            {
                // we need to write the xml attributes ourselves since inner XML we write below
                // does not contain the mapped prefixes from the original standalone doc's 
                // element environment which we would get from writing the actual document element
                // (following XmlSerializer's logic for serializing objects appearing as serialization references)
                foreach (XmlAttribute attribute in _xml.DocumentElement.Attributes)
                {
                    writer.WriteAttributeString(attribute.Prefix, attribute.LocalName, attribute.NamespaceURI, attribute.Value);
                }
            }
        }


        protected override void OnWriteHeaderContents(XmlDictionaryWriter writer, MessageVersion messageVersion)
        {
            if (_xml != null)
            {
                // Written raw and unescaped, so the inner XML must stay well-formed on its own
                // under the copied root attributes.
                writer.WriteRaw(_xml.DocumentElement.InnerXml);
            }
        }


        #region overridden members

        public override string Name { get { return _name; } }


        public override string Namespace { get { return _namespace; } }

        #endregion


        readonly string _name;
        readonly string _namespace;
        readonly XmlDocument _xml;
    }
}
