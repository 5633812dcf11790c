/*
 * Turns one OSCI request into a call on a dynamic proxy built from WSDL, and lets the mappers fill
 * the response. Dispatch runs under a per-instance lock and builds the proxy on first use. It then
 * finds the contract operation whose input action equals the request's SOAP action and creates an
 * empty instance of the proxy method's first parameter type. Next it installs a fresh
 * OsciOperationBehavior that carries the mappers and the merged protection requirements, and
 * finally invokes the method. The proxy and the protection requirements collection are created
 * together once and reused for every later call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using DynamicProxyLibrary;
using Osci.Configuration;
using Osci.MessageMapping;
using Osci.MessageTypes;
using Osci.WsSecurityPolicy;

namespace Osci.Dispatch
{
	internal class Dispatcher
	{
		private readonly EndpointLocator _endpointLocator;
		private readonly EndpointConfiguration _endpointConfiguration;

		private DynamicProxy _proxy;
		private PolicyProtectionRequirementsCollection _policyProtectionRequirements;

		private readonly object _lock = new object();

		public Dispatcher(EndpointLocator endpointLocator, EndpointConfiguration endpointConfiguration)
		{
			_endpointLocator = endpointLocator;
			_endpointConfiguration = endpointConfiguration;
		}

		/// <summary>
		/// The proxy's return value is dropped, so results reach osciResponse only through the
		/// ResponseMapper, which the installed behavior's formatter calls when the reply is read.
		/// The lock stops concurrent calls on this instance from replacing each other's behavior
		/// between preparation and send.
		/// </summary>
		public void Dispatch(OsciRequestBase osciRequest, Stream contentStream, OsciResponseBase osciResponse)
		{
			lock (_lock)
			{
				CreateProxy();
				
				var requestMapper = new RequestMapper(osciRequest, contentStream);
				var responseMapper = new ResponseMapper(osciResponse);

				OperationDescription serviceOperation = FindServiceOperation(osciRequest.Action);
				MethodInfo proxyMethod = FindProxyMethod(serviceOperation);

				object inputMessage = CreateProxyInputMessage(proxyMethod);

				PrepareServiceOperation(serviceOperation, requestMapper, responseMapper, _policyProtectionRequirements, inputMessage);

				SendMessage(serviceOperation, inputMessage);
			}
		}

		private void CreateProxy()
		{
			if (_proxy == null)
			{
				// A new collection is handed to the proxy factory with each proxy, and
				// PrepareServiceOperation later reads message, operation and global requirements
				// from it, so the two fields must stay paired.
				_policyProtectionRequirements = new PolicyProtectionRequirementsCollection();
				_proxy = DynamicProxyManager.GetProxy(_endpointLocator, _policyProtectionRequirements, GetEndpointConfigurators());
				ConfigureProxy();
			}
		}

		private IEnumerable<IEndpointConfigurator> GetEndpointConfigurators()
		{
			// A null configuration means no endpoint configurators; DynamicProxyManager also
			// treats a null sequence as empty.
			return _endpointConfiguration == null ? Enumerable.Empty<IEndpointConfigurator>() : _endpointConfiguration.EndpointConfigurators;
		}

		private void ConfigureProxy()
		{
			// Credentials are applied once per proxy, before its first call opens it; an opened
			// proxy's credentials are read-only.
			var clientCredentials = _proxy.GetProperty("ClientCredentials") as ClientCredentials;
			if (clientCredentials != null)
			{
				ConfigureClientCredentials(clientCredentials);
			}
		}

		private void ConfigureClientCredentials(ClientCredentials clientCredentials)
		{
			if (_endpointConfiguration != null)
			{
				foreach (IClientCredentialsConfigurator configurator in _endpointConfiguration.CredentialsConfigurators)
				{
					configurator.Configure(clientCredentials);
				}
			}
		}

		private OperationDescription FindServiceOperation(string soapAction)
		{
			try
			{
				OperationDescriptionCollection operations = _proxy.Endpoint.Contract.Operations;

				// Only input messages are matched. First throws when no operation has that action,
				// and the catch wraps that in an OsciException with the original as inner
				// exception.
				return operations.First(op => op.Messages.Any(m => m.Direction == MessageDirection.Input && m.Action == soapAction));
			}
			catch (Exception e)
			{
				throw new OsciException(string.Format(
						"An error occurred when attempting to find the service operation for SOAP action {0}. See inner exception for details.",
						soapAction), e);
			}
		}

		private static void PrepareServiceOperation(OperationDescription operation, RequestMapper requestMapper, ResponseMapper responseMapper, PolicyProtectionRequirementsCollection protectionRequirements, object requestMessage)
		{
			// First throws if the operation has no input message.
			MessageDescription mainMessage = operation.Messages.First(m => m.Direction == MessageDirection.Input);

			// Requirements from the message, the operation and the whole policy are merged into
			// one set for this call.
			PolicyProtectionRequirements requirements = PolicyProtectionRequirements.Union(new[]
			                                                                               	{
			                                                                               		protectionRequirements.GetMessageProtectionRequirements(operation, mainMessage),
			                                                                               		protectionRequirements.GetOperationProtectionRequirements(operation),
			                                                                               		protectionRequirements.GetGlobalProtectionRequirements()
			                                                                               	});

			// Behaviors is keyed by type, so adding a second OsciOperationBehavior would throw.
			// The previous call's instance is removed first so that each call's mappers replace
			// the last ones.
			operation.Behaviors.Remove<OsciOperationBehavior>();
			operation.Behaviors.Add(new OsciOperationBehavior(requestMapper, responseMapper, requirements, requestMessage));
		}

		private MethodInfo FindProxyMethod(OperationDescription serviceOperation)
		{
			// Proxy methods are looked up by operation name, and an overloaded name makes
			// GetMethod throw AmbiguousMatchException.
			return _proxy.ProxyType.GetMethod(serviceOperation.Name);
		}

		private static object CreateProxyInputMessage(MethodInfo proxyMethod)
		{
			// The method must take at least one parameter. Its type must be creatable by full name
			// from its own assembly through a public parameterless constructor.
			Type messageType = proxyMethod.GetParameters().First().ParameterType;
			return messageType.Assembly.CreateInstance(messageType.FullName);
		}

		private object SendMessage(OperationDescription operation, object message)
		{
			try
			{
				return _proxy.CallMethod(operation.Name, new[] { message });
			}
			catch (TargetInvocationException e)
			{
				FaultException faultException = e.GetContainedFaultException();
				if (faultException == null)
				{
					throw new OsciException("An exception occurred when attempting to send the message. See inner exception for details.", e.InnerException);
				}

				throw new OsciException("A SOAP fault occurred. See SoapFault property for the detailed FaultException.", e.InnerException, faultException);
			}
		}
	}
}
