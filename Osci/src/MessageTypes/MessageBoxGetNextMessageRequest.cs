/*
 * Requests the next message from a message box identified by an earlier request id, reporting the
 * ids of messages last received. Ids are collected through the Add methods or a collection
 * initializer. Send passes them to the base class, which builds the body and dispatches it, and
 * returns a MessageBoxFetchResponse whose fetched message is null when the box had none.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Osci.Configuration;

namespace Osci.MessageTypes
{
  public class MessageBoxGetNextMessageRequest : MessageBoxGetNextRequest, IEnumerable
  {
    /// <summary>
    /// Ids are kept in the order added, duplicates are kept, and nulls are rejected before they
    /// reach the list.
    /// </summary>
    private readonly List<UniqueId> _lastMessagesReceived = new List<UniqueId>();

    public MessageBoxGetNextMessageRequest(EndpointLocator endpointLocator, UniqueId messageBoxRequestId)
      : this(endpointLocator, null, messageBoxRequestId)
    {
    }

    public MessageBoxGetNextMessageRequest(EndpointLocator endpointLocator, EndpointConfiguration endpointConfiguration, UniqueId messageBoxRequestId)
      : base(endpointLocator, endpointConfiguration, messageBoxRequestId)
    {
    }

    public IEnumerable<UniqueId> LastMessagesReceived
    {
      get { return _lastMessagesReceived; }
    }

    public void AddLastMessageReceived(UniqueId messageId)
    {
      // A null id throws here, so LastMessagesReceived never yields null into the request body.
      if (messageId == null)
        throw new ArgumentNullException("messageId");

      _lastMessagesReceived.Add(messageId);
    }

    public void AddLastMessagesReceived(IEnumerable<UniqueId> messageIds)
    {
      if (messageIds == null)
        throw new ArgumentNullException("messageIds");

      // Elements are validated one at a time, so a null element throws after the ids before it are
      // already in the list.
      foreach (var messageId in messageIds)
      {
        AddLastMessageReceived(messageId);
      }
    }

    public void AddLastMessagesReceived(params UniqueId[] messageIds)
    {
      // With no arguments, an empty array is passed and nothing is added.
      AddLastMessagesReceived((IEnumerable<UniqueId>) messageIds);
    }

    /// <summary>
    /// This Add lets a collection initializer list last-received ids directly after the
    /// constructor.
    /// </summary>
    public void Add(UniqueId lastMessageReceived)
    {
      AddLastMessageReceived(lastMessageReceived);
    }

    public MessageBoxFetchResponse Send()
    {
      // The current contents of the list are sent. Ids added after Send returns affect only a
      // later Send.
      return Send<MessageBoxFetchResponse>(LastMessagesReceived);
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return _lastMessagesReceived.GetEnumerator();
    }
  }
}
