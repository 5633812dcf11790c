/*
 * Wraps the formatter that WCF generated for an operation. Outgoing requests pass through the
 * RequestMapper, and incoming replies are shown to the ResponseMapper before normal
 * deserialization.
 */
using System.Linq;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using Osci.MessageMapping;

namespace Osci.Dispatch
{
	internal class OsciMessageFormatter : IClientMessageFormatter
	{
		private readonly IClientMessageFormatter _originalFormatter;
		private readonly RequestMapper _requestMapper;
		private readonly ResponseMapper _responseMapper;

		private object _cachedOriginalRequest;
		private Message _cachedMappedRequest;

		public OsciMessageFormatter(RequestMapper requestMapper, ResponseMapper responseMapper, IClientMessageFormatter originalFormatter)
		{
			_requestMapper = requestMapper;
			_responseMapper = responseMapper;
			_originalFormatter = originalFormatter;
		}

		#region IClientMessageFormatter Members

		public object DeserializeReply(Message message, object[] parameters)
		{
			// A Message can be read only once, so the whole reply is buffered. The mapper reads
			// the buffer, and the original formatter gets a fresh copy made from it.
			MessageBuffer clonedMessageBuffer = message.CreateBufferedCopy(int.MaxValue);

			_responseMapper.MapResponse(clonedMessageBuffer);

			return _originalFormatter.DeserializeReply(clonedMessageBuffer.CreateMessage(), parameters);
		}

		public Message SerializeRequest(MessageVersion messageVersion, object[] parameters)
		{
			// The cache is hit when the first parameter is the same object reference. Serializing
			// the same request again, as happens after the behavior's up-front serialization,
			// returns the same mapped Message instead of mapping it a second time.
			if (parameters.FirstOrDefault() == _cachedOriginalRequest)
			{
				return _cachedMappedRequest;
			}

			Message originalMessage = _originalFormatter.SerializeRequest(messageVersion, parameters);
			Message mappedMessage = _requestMapper.MapRequest(originalMessage);

			_cachedOriginalRequest = parameters.FirstOrDefault();
			_cachedMappedRequest = mappedMessage;

			return mappedMessage;
		}

		#endregion
	}
}
