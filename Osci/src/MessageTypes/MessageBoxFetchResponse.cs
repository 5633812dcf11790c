/*
 * Exposes the message a message box returned in the body of the stored SOAP response, in three
 * forms: a raw XmlReader, a Stream, or a parsed ReadonlyOsciRequest. The parsed form reads the
 * body as a full SOAP message, maps its headers onto an OsciRequest and is cached after the first
 * call.
 */
using System.IO;
using System.Xml;
using Osci.MessageMapping;
using Osci.Messaging.Serialization;
using System.ServiceModel.Channels;

namespace Osci.MessageTypes
{
  public class MessageBoxFetchResponse : MessageBoxResponseBase
  {
    private ReadonlyOsciRequest _fetched;

    internal MessageBoxFetchResponse()
    {
    }

    /// <summary>
    /// Returns an OSCI message if the message box had one available. This returns <see langword="null"/> if no
    /// message was available in the message box.
    /// </summary>
    public ReadonlyOsciRequest GetFetchedMessage()
    {
      // The emptiness check comes before the cache, so an empty response always yields null and
      // nothing is cached.
      if (IsSoapMessageNullOrEmpty())
        return null;

      if (_fetched == null)
        _fetched = InitializeFetchedMessageInstance();

      return _fetched;
    }

    public XmlReader GetFetchedMessageAsSoap()
    {
      return GetSoapMessageBodyReader();
    }

    public Stream GetFetchedMessageAsStream()
    {
      // The reader is disposed once the stream has been created from it. With no message, it is
      // null and null is returned.
      using (var bodyReader = GetSoapMessageBodyReader())
        return bodyReader == null ? null : XmlStream.CreateFrom(bodyReader);
    }

    private ReadonlyOsciRequest InitializeFetchedMessageInstance()
    {
      // The fetched body is read as a SOAP 1.2 / WS-Addressing 1.0 message, with int.MaxValue as
      // the header size limit.
      using (var fetchedSoapMessage = Message.CreateMessage(GetFetchedMessageAsSoap(), int.MaxValue, MessageVersion.Soap12WSAddressing10))
      {
        // The buffered copy lets the fetched message be read again after the using block disposes
        // the message. The same buffer feeds the header mapping and the returned wrapper.
        var messageBuffer = fetchedSoapMessage.CreateBufferedCopy(int.MaxValue);
        var request = new OsciRequest();
        new ResponseMapper(request).MapResponse(messageBuffer);

        return new ReadonlyOsciRequest(request, messageBuffer);
      }
    }
  }
}
