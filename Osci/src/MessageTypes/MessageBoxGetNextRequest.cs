/*
 * Base for message-box "get next" requests. It holds the required message-box request id, fixes
 * one SOAP action for every subclass, and turns the id plus a list of last-received ids into an
 * XML body stream sent through OsciRequestBase.Send.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Osci.Configuration;
using Osci.Messaging.OsciTransport;
using Osci.Messaging.Serialization;

namespace Osci.MessageTypes
{
  public abstract class MessageBoxGetNextRequest : OsciRequestBase
  {
    protected MessageBoxGetNextRequest(EndpointLocator endpointLocator, EndpointConfiguration endpointConfiguration, UniqueId messageBoxRequestId)
      : base(endpointLocator, endpointConfiguration)
    {
      // The request id is checked before the base constructor's fields are used, and null throws.
      if (messageBoxRequestId == null)
        throw new ArgumentNullException("messageBoxRequestId");

      MessageBoxRequestId = messageBoxRequestId;
    }

    public UniqueId MessageBoxRequestId { get; private set; }

    protected TResponse Send<TResponse>()
      where TResponse : OsciResponseBase
    {
      // This overload sends the request with an empty list of last-received ids.
      return Send<TResponse>(System.Linq.Enumerable.Empty<UniqueId>());
    }

    protected TResponse Send<TResponse>(IEnumerable<UniqueId> lastMessagesReceived)
      where TResponse : OsciResponseBase
    {
      var body = new MessageBoxGetNextRequestBody(MessageBoxRequestId.ToString(), lastMessagesReceived);
      // The stream is disposed after the dispatch and the response have completed.
      using (var contentStream = XmlStream.CreateFrom(body, true))
        return Send<TResponse>(contentStream);
    }

    /// <summary>
    /// The action is sealed, so every subclass sends the same MsgBoxGetNextRequest action.
    /// </summary>
    protected internal sealed override string SoapAction
    {
      get { return "http://www.osci.eu/ws/2008/05/transport/urn/messageTypes/MsgBoxGetNextRequest"; }
    }
  }
}
