/*
 * Fills an OSCI message object from the headers of a received SOAP message buffer. MapResponse
 * first hands the buffer to the target: a response stores it, while a request gets a no-op. It
 * then creates one message from the buffer and runs the WS-Addressing and OSCI mappers over its
 * headers, collecting the name and namespace of each header they handle. Headers not in that
 * collection are rewritten as string-valued headers and given to the additional-headers mapper.
 * The temporary message is closed at the end, while the buffer stays with whoever passed it.
 */
using System;
using System.IO;
using System.ServiceModel.Channels;
using System.Xml;
using Osci.MessageMapping;
using Osci.MessageTypes;

namespace Osci.MessageMapping
{
  internal class ResponseMapper
  {
    private readonly object _osciMessage;
    private readonly Action<MessageBuffer> _setSoapMessage;

    public ResponseMapper(OsciResponseBase osciMessage)
    {
      _osciMessage = osciMessage;
      // For responses the buffer is kept on the object, so the body can later be read from
      // SoapMessage.
      _setSoapMessage = m => osciMessage.SoapMessage = m;
    }

    public ResponseMapper(OsciRequestBase osciMessage)
    {
      _osciMessage = osciMessage;
      // OsciRequestBase has no SoapMessage property, so for a request target the buffer is not
      // stored anywhere.
      _setSoapMessage = _ => { };
    }

    public void MapResponse(MessageBuffer soapMessageBuffer)
    {
      _setSoapMessage(soapMessageBuffer);

      var message = soapMessageBuffer.CreateMessage();
      var rawHeaders = message.Headers;
      var osciMessageReflector = new OsciMessageReflector(_osciMessage);
      var wsaMappedHeaders = MapWsAddressing(osciMessageReflector, rawHeaders);
      var osciMappedHeaders = MapOsci(osciMessageReflector, rawHeaders);
      // Concat merges both name sets. Only raw headers absent from the merged set reach the
      // additional-headers mapper.
      MapAdditional(osciMessageReflector, rawHeaders, HeaderNameCollection.Concat(wsaMappedHeaders, osciMappedHeaders));

      message.Close();
    }

    private static HeaderNameCollection MapWsAddressing(OsciMessageReflector osciMessageReflector, MessageHeaders rawHeaders)
    {
      var mappedHeaders = new HeaderNameCollection();
      foreach (var mapper in osciMessageReflector.GetWsAddressingHeaderMappers())
      {
        mapper.MapResponse(rawHeaders);
        // Every WS-Addressing mapper's name is recorded whether or not its header was present in
        // the message. OSCI names below count only when MapResponse returns true.
        mappedHeaders.Add(mapper.HeaderName, mapper.HeaderNamespace);
      }
      return mappedHeaders;
    }

    private static HeaderNameCollection MapOsci(OsciMessageReflector osciMessageReflector, MessageHeaders soapHeaders)
    {
      var mappedHeaders = new HeaderNameCollection();
      foreach (var mapper in osciMessageReflector.GetOsciHeaderMappers())
      {
        if (mapper.MapResponse(soapHeaders))
          mappedHeaders.Add(mapper.HeaderName, mapper.HeaderNamespace);
      }
      return mappedHeaders;
    }

    private static void MapAdditional(OsciMessageReflector osciMessageReflector, MessageHeaders rawHeaders, HeaderNameCollection mappedHeaders)
    {
      var unmappedHeaders = FindUnmappedHeaders(rawHeaders, mappedHeaders);
      osciMessageReflector.GetAdditionalHeadersMapper().MapResponse(unmappedHeaders);
    }

    private static MessageHeaders FindUnmappedHeaders(MessageHeaders rawHeaders, HeaderNameCollection mappedHeaders)
    {
      // The new collection uses the raw headers' message version, so the headers created below
      // belong to the same SOAP/addressing version.
      var unmappedHeaders = new MessageHeaders(rawHeaders.MessageVersion);
      for (int i = 0; i < rawHeaders.Count; i++)
      {
        var unmappedHeaderInfo = rawHeaders[i];
        if (mappedHeaders.Contains(unmappedHeaderInfo.Name, unmappedHeaderInfo.Namespace))
          continue;

        // Each unmapped header gets its own StringBuilder and writers, so contents from one header
        // never leak into the next.
        var sb = new System.Text.StringBuilder();
        StringWriter stringWriter = null;
        XmlWriter xmlWriter = null;
        try
        {
          stringWriter = new StringWriter(sb);
          // Fragment conformance lets the writer accept header contents that are text or several
          // sibling elements without a single root.
          xmlWriter = XmlWriter.Create(stringWriter, new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment });
          rawHeaders.WriteHeaderContents(i, xmlWriter);
          xmlWriter.Flush();
          // Only the header's contents are written, not its element. For example, a header Foo
          // containing <a>1</a> becomes a header Foo, with the same namespace, whose value is the
          // string "<a>1</a>".
          unmappedHeaders.Add(MessageHeader.CreateHeader(unmappedHeaderInfo.Name, unmappedHeaderInfo.Namespace, sb.ToString()));
        }
        finally
        {
          // If XmlWriter.Create threw, only the StringWriter exists, and it is disposed instead.
          if (xmlWriter != null)
            xmlWriter.Close();
          else if (stringWriter != null)
            stringWriter.Dispose();
        }
      }

      return unmappedHeaders;
    }
  }
}
