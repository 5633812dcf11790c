/*
 * Copies the values of an outgoing OSCI request object onto the headers of a WCF SOAP message.
 * When a content stream is given, it also replaces the message with a new one whose body is that
 * stream. MapRequest runs three header passes in a fixed order: WS-Addressing, then OSCI, then
 * additional headers. Each pass is driven by mappers from an OsciMessageReflector that the
 * constructor builds once over the request. The passes write into the original message before any
 * copy is made, so the replacement message inherits the headers through CopyHeadersFrom.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using Osci.MessageMapping;
using Osci.MessageTypes;

namespace Osci.MessageMapping
{
  internal class RequestMapper
  {
    private readonly OsciMessageReflector _osciMessageReflector;
    private readonly Stream _contentStream;

    public RequestMapper(OsciRequestBase osciRequest, Stream contentStream)
    {
      _osciMessageReflector = new OsciMessageReflector(osciRequest);
      _contentStream = contentStream;
    }

    public Message MapRequest(Message originalSoapMessage)
    {
      MapWsAddressing(_osciMessageReflector, originalSoapMessage.Headers);
      MapOsci(_osciMessageReflector, originalSoapMessage.Headers);
      MapAdditional(_osciMessageReflector, originalSoapMessage.Headers);

      // With no content stream, the original message is returned with the headers the three passes
      // added or changed in place.
      if (_contentStream == null)
        return originalSoapMessage;

      // The action is passed as null. The Action header, if any, arrives with the headers copied
      // from the original on the next line.
      var newSoapMessage = Message.CreateMessage(originalSoapMessage.Version, null, new OpaqueSoapBodyWriter(_contentStream));
      newSoapMessage.Headers.CopyHeadersFrom(originalSoapMessage);
      // Message properties are carried over too, so the new message differs from the original only
      // in its body.
      newSoapMessage.Properties.CopyProperties(originalSoapMessage.Properties);
      return newSoapMessage;
    }

    private static void MapWsAddressing(OsciMessageReflector osciMessageReflector, MessageHeaders rawHeaders)
    {
      foreach (var mapper in osciMessageReflector.GetWsAddressingHeaderMappers())
      {
        mapper.MapRequest(rawHeaders);
      }
    }

    private static void MapOsci(OsciMessageReflector osciMessageReflector, MessageHeaders rawHeaders)
    {
      foreach (var mapper in osciMessageReflector.GetOsciHeaderMappers())
      {
        mapper.MapRequest(rawHeaders);
      }
    }

    private static void MapAdditional(OsciMessageReflector osciMessageReflector, MessageHeaders rawHeaders)
    {
      osciMessageReflector.GetAdditionalHeadersMapper().MapRequest(rawHeaders);
    }

    [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", Justification = "_bodyContent is not owned by OpaqueSoapBodyWriter")]
    private class OpaqueSoapBodyWriter : BodyWriter
    {
      private readonly Stream _bodyContent;

      /// <summary>
      /// The writer is declared unbuffered, so the body is pulled from the stream at write time
      /// rather than held in memory beforehand.
      /// </summary>
      public OpaqueSoapBodyWriter(Stream bodyContent)
          : base(false /* isBuffered */)
      {
        _bodyContent = bodyContent;
      }

      protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
      {
        // XmlReader.Create with default settings does not close the input, so disposing the reader
        // leaves the stream open for its owner. WriteNode with true copies the stream's XML into
        // the body.
        using (var bodyReader = XmlReader.Create(_bodyContent))
          writer.WriteNode(bodyReader, true);
      }
    }
  }
}
