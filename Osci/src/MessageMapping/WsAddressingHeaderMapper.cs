/*
 * Moves one WS-Addressing header between a property of an OSCI message object, reached through a
 * HeaderHandle, and WCF MessageHeaders, in both directions. On the request side it reads the
 * property and either sets the matching typed header or adds CustomMessageHeaders holding values
 * converted to proxy types. On the response side it reads the typed header or finds headers by
 * name and namespace, converts proxy values back to facade types and stores them in the property.
 * The _isCollection flag chooses between the single and multiple paths, and the header's local
 * name selects the case in every switch.
 */
using System;
using System.Collections;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Osci.MessageChannel;
using Osci.Messaging.WsAddressing;
using Osci.Messaging.Core;
using System.Xml;

namespace Osci.MessageMapping
{
  internal class WsAddressingHeaderMapper
  {
    private readonly HeaderHandle _header;
    private readonly bool _isCollection;

    public WsAddressingHeaderMapper(HeaderHandle header, bool isCollection)
    {
      _header = header;
      _isCollection = isCollection;
    }

    public string HeaderName
    {
      get { return _header.Name; }
    }

    public string HeaderNamespace
    {
      get { return _header.Namespace; }
    }

    /// <summary>
    /// Gives the CLR type of the header value for each of the seven supported local names. It is
    /// used only to choose the proxy type when deserializing a header on the response side, and any
    /// other name throws NotSupportedException.
    /// </summary>
    private Type HeaderValueType
    {
      get
      {
        switch (_header.Name)
        {
          case "Action":
            return typeof(String);
          case "FaultTo":
          case "From":
          case "ReplyTo":
            return typeof(EndpointAddress);
          case "MessageID":
            return typeof(UniqueId);
          case "RelatesTo":
            return typeof(Relationship);
          case "To":
            return typeof(Uri);
          default:
            throw new NotSupportedException();
        }
      }
    }

    public void MapRequest(MessageHeaders targetHeaders)
    {
      var headerValue = _header.GetValue();
      
      // For a collection, the property value must be enumerable, and each element becomes one
      // header.
      if (_isCollection)
        MapMultipleRequestHeaders((IEnumerable) headerValue, targetHeaders);
      else
        MapSingleRequestHeader(headerValue, targetHeaders);
    }

    private void MapMultipleRequestHeaders(IEnumerable headerValues, MessageHeaders targetHeaders)
    {
      foreach (var sourceValue in headerValues)
      {
        // Null elements are skipped, so they produce no header instead of an empty one.
        if (sourceValue == null)
          continue;

        var proxyValue = MessagingTypeConverter.ConvertToProxyType(sourceValue);
        // Every element gets its own header with the same name and namespace. A list of two
        // relationships therefore yields two RelatesTo headers.
        targetHeaders.Add(new CustomMessageHeader(_header.Name, _header.Namespace, proxyValue));
      }
    }

    private void MapSingleRequestHeader(object sourceValue, MessageHeaders targetHeaders)
    {
      // A null property means the header is absent, so nothing is written to the target.
      if(sourceValue == null)
        return;

      switch (_header.Name)
      {
        // The Action case writes nothing, so the target's Action header stays as it already is.
        case "Action":
          break;
        case "FaultTo":
          targetHeaders.FaultTo = (EndpointAddress) sourceValue;
          break;
        case "From":
          targetHeaders.From = (EndpointAddress) sourceValue;
          break;
        case "MessageID":
          targetHeaders.MessageId = (UniqueId) sourceValue;
          break;
        case "RelatesTo":
          // RelatesTo is not set through a typed MessageHeaders property. It is converted to its
          // proxy type and added as a custom header.
          var proxyValue = MessagingTypeConverter.ConvertToProxyType(sourceValue);
          targetHeaders.Add(
            new CustomMessageHeader(_header.Name, _header.Namespace,
            proxyValue)
          );
          break;
        case "ReplyTo":
          targetHeaders.ReplyTo = (EndpointAddress) sourceValue;
          break;
        case "To":
          targetHeaders.To = (Uri) sourceValue;
          break;
      }
    }

    public void MapResponse(MessageHeaders soapHeaders)
    {
      if (_isCollection)
        MapMultipleResponseHeaders(soapHeaders);
      else
        MapSingleResponseHeader(soapHeaders);
    }

    private void MapMultipleResponseHeaders(MessageHeaders soapHeaders)
    {
      // The property must already hold an IList instance. Matching headers are appended to it, so
      // entries it contained before the call remain.
      var associatedProperty = (IList) _header.GetValue();
      // Collects the indexes of all headers whose name and namespace both match this mapper's
      // header.
      var headerIndexes = soapHeaders.FindMatchingHeaders(
        h => (h.Name == _header.Name) && (h.Namespace == _header.Namespace)
      );

      foreach (var index in headerIndexes)
      {
        // Each header is deserialized as the proxy type of HeaderValueType and converted to the
        // facade type before it is stored.
        var proxyValue = soapHeaders.GetHeader(index, MessagingTypeConverter.GetProxyType(HeaderValueType));
        var facadeValue = MessagingTypeConverter.ConvertToFacadeType(proxyValue);
        associatedProperty.Add(facadeValue);
      }
    }

    private void MapSingleResponseHeader(MessageHeaders soapHeaders)
    {
      // The typed MessageHeaders getters return null when their header is absent, so in those
      // cases the property is set to null.
      switch (_header.Name)
      {
        case "Action":
          _header.SetValue(soapHeaders.Action);
          break;
        case "FaultTo":
          _header.SetValue(soapHeaders.FaultTo);
          break;
        case "From":
          _header.SetValue(soapHeaders.From);
          break;
        case "MessageID":
          _header.SetValue(soapHeaders.MessageId);
          break;
        case "RelatesTo":
          var headerIndex = soapHeaders.FindHeader(HeaderName, HeaderNamespace);
          // FindHeader returns -1 when there is no RelatesTo header. Unlike the other cases, the
          // property is then left unchanged.
          if (headerIndex >= 0)
          {
            var proxyValue = soapHeaders.GetHeader(headerIndex, MessagingTypeConverter.GetProxyType(HeaderValueType));
            _header.SetValue(MessagingTypeConverter.ConvertToFacadeType(proxyValue));
          }
          break;
        case "ReplyTo":
          _header.SetValue(soapHeaders.ReplyTo);
          break;
        case "To":
          _header.SetValue(soapHeaders.To);
          break;
      }
    }
  }
}
