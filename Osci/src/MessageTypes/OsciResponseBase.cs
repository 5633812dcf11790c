/*
 * Base for received OSCI responses. Mappers fill MessageId, FaultTo and AdditionalHeadersInternal
 * from the incoming headers and store the raw buffer in SoapMessage. Subclasses then check whether
 * the buffer is empty and read the body lazily through GetSoapMessageBodyReader.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using Osci.MessageChannel;
using Osci.MessageMapping;
using Osci.Messaging;

namespace Osci.MessageTypes
{
  public abstract class OsciResponseBase
  {
    protected abstract string SoapAction { get; }

    protected OsciResponseBase()
    {
        // The collection is created up front, so the additional-headers mapper always has a target
        // to fill.
        AdditionalHeadersInternal = new MessageHeaders(MessageVersion.Soap12WSAddressing10);
    }

    [WsAddressingMessageHeader]
    public string Action
    {
      get { return SoapAction; }
      // Writes are ignored, so Action always reports this type's SoapAction rather than the
      // received value.
      internal set { }
    }

    [WsAddressingMessageHeader(Name = "MessageID")]
    public UniqueId MessageId { get; internal set; }

    [WsAddressingMessageHeader]
    public EndpointAddress FaultTo { get; internal set; }

    public IEnumerable<MessageHeader> AdditionalHeaders
    {
      get
      {
        // Headers that are already MessageHeader instances are returned as they are. Others are
        // rebuilt with CreateHeader from their name, namespace and the value from GetHeaderValue.
        for (var i = 0; i < AdditionalHeadersInternal.Count; i++)
        {
          var header = AdditionalHeadersInternal[i];
          if (header is MessageHeader)
            yield return (MessageHeader) header;
          else
            yield return MessageHeader.CreateHeader(header.Name, header.Namespace, AdditionalHeadersInternal.GetHeaderValue(i));
        }
      }
    }

    [AdditionalMessageHeaders]
    internal MessageHeaders AdditionalHeadersInternal { get; private set; }

    internal MessageBuffer SoapMessage { get; set; }

    private bool? _isEmpty;

    /// <summary>
    /// The result is computed once and cached. Assigning SoapMessage after the first call does not
    /// change the answer.
    /// </summary>
    protected bool IsSoapMessageNullOrEmpty()
    {
      if (!_isEmpty.HasValue)
        _isEmpty = SoapMessage.IsNullOrEmpty();

      return _isEmpty.Value;
    }

    protected XmlReader GetSoapMessageBodyReader()
    {
      if (IsSoapMessageNullOrEmpty())
        return null;

      var message = SoapMessage.CreateMessage();
      // The message, a copy of the buffer, stays open: closing it would end the reader, which
      // the caller must dispose.
      return message.GetReaderAtBodyContents();
    }
  }
}
