/*
 * Base for outgoing OSCI requests. It carries the WS-Addressing Action, From and FaultTo values
 * and a list of extra SOAP headers, each marked with an attribute that tells the message mappers
 * how to treat it. It also keeps the endpoint locator and configuration used for sending.
 * Send<TResponse> creates the response instance and hands the request, body stream and response to
 * a Dispatcher, which fills the response in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Osci.Configuration;
using Osci.Dispatch;
using Osci.MessageMapping;

namespace Osci.MessageTypes
{
  public abstract class OsciRequestBase
  {
    protected internal abstract string SoapAction { get; }

    /// <summary>
    /// Extra headers are held in a SOAP 1.2 / WS-Addressing 1.0 collection and are exposed
    /// read-only through AdditionalHeaders.
    /// </summary>
    private readonly MessageHeaders _additionalHeaders =
      new MessageHeaders(MessageVersion.Soap12WSAddressing10);

    protected OsciRequestBase(
        EndpointLocator endpointLocator,
        EndpointConfiguration endpointConfiguration)
    {
        if (endpointLocator == null)
            throw new ArgumentNullException("endpointLocator");
        // The locator must already have a selected endpoint when the request is constructed, not
        // only when it is sent.
        if (endpointLocator.SelectedEndpoint == null)
            throw new ArgumentException("endpointLocator has no selected endpoint.");

        _endpointLocator = endpointLocator;
        // The configuration may be null, which is what the subclasses' shorter constructors pass.
        _endpointConfiguration = endpointConfiguration;
    }

    /// <summary>
    /// This constructor leaves both endpoint fields null.
    /// </summary>
    protected OsciRequestBase()
    {
    }

    [WsAddressingMessageHeader]
    public string Action
    {
      get { return SoapAction; }
      // Writes are ignored, so the value always comes from SoapAction even after mapping assigns
      // it.
      internal set { }
    }

    [WsAddressingMessageHeader]
    public EndpointAddress From { get; set; }

    [WsAddressingMessageHeader]
    public EndpointAddress FaultTo { get; set; }

    [AdditionalMessageHeaders]
    public IEnumerable<MessageHeaderInfo> AdditionalHeaders
    {
      get { return _additionalHeaders; }
    }

    public void AddAdditionalHeader(MessageHeader header)
    {
      if (header == null)
        throw new ArgumentNullException("header");

      _additionalHeaders.Add(header);
    }

    public void AddAdditionalHeaders(IEnumerable<MessageHeader> headers)
    {
      if (headers == null)
        throw new ArgumentNullException("headers");

      // Headers are added one by one, so a null element throws after the ones before it have been
      // added.
      foreach (var header in headers)
      {
        AddAdditionalHeader(header);
      }
    }

    public void AddAdditionalHeaders(params MessageHeader[] headers)
    {
      AddAdditionalHeaders((IEnumerable<MessageHeader>) headers);
    }

    private readonly EndpointLocator _endpointLocator;
    private readonly EndpointConfiguration _endpointConfiguration;

    protected TResponse Send<TResponse>(Stream contentStream)
      where TResponse : OsciResponseBase
    {
      // Passing true allows non-public parameterless constructors, such as
      // MessageBoxFetchResponse's internal one.
      var response = (TResponse) Activator.CreateInstance(typeof (TResponse), true);
      var dispatcher = new Dispatcher(_endpointLocator, _endpointConfiguration);
      // The dispatcher fills the response object passed in, which is then returned.
      dispatcher.Dispatch(this, contentStream, response);

      return response;
    }
  }
}
