/*
 * A client-side operation behavior that installs an OsciMessageFormatter and widens WCF's channel
 * protection requirements to cover the headers the mapped request actually carries.
 * AddBindingParameters captures the ChannelProtectionRequirements from the binding parameters.
 * ApplyClientBehavior then serializes the prepared request message once, checks each resulting
 * header against the policy requirements, and adds the required headers and the body to the
 * signature and encryption parts. The dispatch-side members do nothing.
 */
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Security;
using System.Xml;
using Osci.MessageMapping;
using Osci.WsSecurityPolicy;

namespace Osci.Dispatch
{
	internal class OsciOperationBehavior : IOperationBehavior
	{
		private readonly RequestMapper _requestMapper;
		private readonly ResponseMapper _responseMapper;
		private readonly PolicyProtectionRequirements _messageProtectionRequirements;
		/// <summary>
		/// Set in AddBindingParameters and written to in ApplyClientBehavior, so
		/// AddBindingParameters must run first or EnforceProtectionRequirements fails on null.
		/// </summary>
		private ChannelProtectionRequirements _channelProtectionRequirements;
		private readonly object _requestMessage;

		public OsciOperationBehavior(RequestMapper requestMapper, ResponseMapper responseMapper, PolicyProtectionRequirements messageProtectionRequirements, object requestMessage)
		{
			_requestMapper = requestMapper;
			_responseMapper = responseMapper;
			_messageProtectionRequirements = messageProtectionRequirements;
			_requestMessage = requestMessage;
		}

		#region IOperationBehavior Members

		public void Validate(OperationDescription operationDescription)
		{
		}

		public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation)
		{
		}

		public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation)
		{
			var messageFormatter = new OsciMessageFormatter(_requestMapper, _responseMapper, clientOperation.Formatter);

			// The request is serialized up front only to learn its header names. The formatter
			// caches the result, so the later real call with the same object reuses this Message.
			Message dummyRequest = messageFormatter.SerializeRequest(MessageVersion.Soap12WSAddressing10, new[] { _requestMessage });

			EnforceProtectionRequirements(dummyRequest.Headers);

			// Installed only after the protection parts are updated; it replaces the generated
			// formatter for this operation.
			clientOperation.Formatter = messageFormatter;
		}

		public void AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection bindingParameters)
		{
			_channelProtectionRequirements = bindingParameters.Find<ChannelProtectionRequirements>();
		}

		#endregion

		private void EnforceProtectionRequirements(IEnumerable<MessageHeaderInfo> messageHeaders)
		{
			foreach (MessageHeaderInfo header in messageHeaders)
			{
				if (_messageProtectionRequirements.IsSignatureRequired(header))
				{
					AddHeader(_channelProtectionRequirements.IncomingSignatureParts.ChannelParts.HeaderTypes, header);
				}

				if (_messageProtectionRequirements.IsEncryptionRequired(header))
				{
					AddHeader(_channelProtectionRequirements.IncomingEncryptionParts.ChannelParts.HeaderTypes, header);
				}
			}

			if (_messageProtectionRequirements.MustSignBody)
			{
				_channelProtectionRequirements.IncomingSignatureParts.ChannelParts.IsBodyIncluded = true;
			}

			if (_messageProtectionRequirements.MustEncryptBody)
			{
				_channelProtectionRequirements.IncomingEncryptionParts.ChannelParts.IsBodyIncluded = true;
			}
		}

		private static void AddHeader(ICollection<XmlQualifiedName> collection, MessageHeaderInfo header)
		{
			// Headers are compared by name and namespace, so a header seen twice, or one already
			// listed, is added only once.
			if (!collection.Any(h => (h.Name == header.Name && h.Namespace == header.Namespace)))
			{
				collection.Add(new XmlQualifiedName(header.Name, header.Namespace));
			}
		}
	}
}
