/*
 * Common base for message-box responses. Its public properties are read from the MsgBoxResponse
 * OSCI header, which the attribute on the internal MessageBoxResponse property binds for the
 * mappers.
 */
using System.Xml;
using Osci.MessageMapping;
using Osci.Messaging.OsciTransport;

namespace Osci.MessageTypes
{
  public abstract class MessageBoxResponseBase : OsciResponseBase
  {
    private UniqueId _requestId;

    public UniqueId RequestId
    {
      get
      {
        // The id is parsed on first access and cached. If the header's RequestId is null or empty,
        // _requestId stays null and the check runs again on each access.
        if (_requestId == null && !string.IsNullOrEmpty(MessageBoxResponse.RequestId))
          _requestId = new UniqueId(MessageBoxResponse.RequestId);
        return _requestId;
      }
    }

    public int? ItemsPending
    {
      get { return MessageBoxResponse.ItemsPending; }
    }

    public MessageBoxReason NoMessageAvailable
    {
      get { return MessageBoxResponse.NoMessageAvailable; }
    }

    /// <summary>
    /// The name and namespace given here tell the OSCI header mappers which incoming header fills
    /// this property.
    /// </summary>
    [OsciMessageHeader(Name = "MsgBoxResponse", Namespace = "http://www.osci.eu/ws/2008/05/transport")]
    internal MessageBoxResponse MessageBoxResponse { get; set; }

    protected sealed override string SoapAction
    {
      get { return "http://www.osci.eu/ws/2008/05/transport/urn/messageTypes/MsgBoxResponse"; }
    }
  }
}
