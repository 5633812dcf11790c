/*
 * Builds and sends an OSCI message-box close request for one earlier message-box request id,
 * optionally listing the ids of messages last received. Callers collect those ids through the Add
 * methods, and IEnumerable together with Add also permits collection-initializer syntax. Send
 * serializes the request id and the id list into a body, streams it as XML and dispatches it
 * through the base class, expecting a MessageBoxCloseResponse, which it does not return.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Osci.Configuration;
using Osci.Messaging.OsciTransport;
using Osci.Messaging.Serialization;

namespace Osci.MessageTypes
{
  public class MessageBoxCloseRequest : OsciRequestBase, IEnumerable
  {
    /// <summary>
    /// Ids are kept in the order added, duplicates are kept, and null is never stored because every
    /// add path goes through AddLastMessageReceived.
    /// </summary>
    private readonly List<UniqueId> _lastMessagesReceived = new List<UniqueId>();

    public MessageBoxCloseRequest(EndpointLocator endpointLocator, UniqueId messageBoxRequestId)
      : this(endpointLocator, null, messageBoxRequestId)
    {
    }

    public MessageBoxCloseRequest(EndpointLocator endpointLocator, EndpointConfiguration endpointConfiguration, UniqueId messageBoxRequestId)
      : base(endpointLocator, endpointConfiguration)
    {
      // The request id is required. The two-argument constructor still validates it, and it passes
      // a null endpoint configuration.
      if (messageBoxRequestId == null)
        throw new ArgumentNullException("messageBoxRequestId");

      MessageBoxRequestId = messageBoxRequestId;
    }

    public UniqueId MessageBoxRequestId { get; private set; }

    public IEnumerable<UniqueId> LastMessagesReceived
    {
      get { return _lastMessagesReceived; }
    }

    public void AddLastMessageReceived(UniqueId messageId)
    {
      if (messageId == null)
        throw new ArgumentNullException("messageId");

      _lastMessagesReceived.Add(messageId);
    }

    public void AddLastMessagesReceived(IEnumerable<UniqueId> messageIds)
    {
      if (messageIds == null)
        throw new ArgumentNullException("messageIds");

      // Elements are checked one by one, so a null in the middle throws only after the earlier ids
      // have already been added.
      foreach (var messageId in messageIds)
      {
        AddLastMessageReceived(messageId);
      }
    }

    /// <summary>
    /// Called with no arguments, this passes an empty array and adds nothing. Called with a null
    /// array, it throws from the overload above.
    /// </summary>
    public void AddLastMessagesReceived(params UniqueId[] messageIds)
    {
      AddLastMessagesReceived((IEnumerable<UniqueId>) messageIds);
    }

    /// <summary>
    /// With this Add, a collection initializer such as new MessageBoxCloseRequest(locator, id) {
    /// id1, id2 } adds id1 and id2.
    /// </summary>
    public void Add(UniqueId lastMessageReceived)
    {
      AddLastMessageReceived(lastMessageReceived);
    }

    public void Send()
    {
      var body = new MessageBoxCloseRequestBody(MessageBoxRequestId.ToString(), LastMessagesReceived);
      // The content stream is disposed only after the dispatch returns, so it stays open while the
      // request is sent.
      using (var contentStream = XmlStream.CreateFrom(body, true))
        Send<MessageBoxCloseResponse>(contentStream);
    }

    protected internal override string SoapAction
    {
      get { return "http://www.osci.eu/ws/2008/05/transport/urn/messageTypes/MsgBoxCloseRequest"; }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return _lastMessagesReceived.GetEnumerator();
    }
  }
}
