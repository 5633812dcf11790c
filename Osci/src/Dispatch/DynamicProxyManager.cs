/*
 * Builds a dynamic proxy for the endpoint chosen by an EndpointLocator. It imports the locator's
 * metadata into a WsdlImporter together with the policy requirements collection, and creates a
 * DynamicProxyFactory for the selected service and port. It then runs each endpoint configurator
 * on the factory's endpoint and only after that instantiates the proxy. A static lock serializes
 * all proxy creation, and every factory shares one ProxyTypesImporter.
 */
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Reflection;
using System.ServiceModel.Description;
using DynamicProxyLibrary;
using Osci.Configuration;
using Osci.WsSecurityPolicy;

namespace Osci.Dispatch
{
	internal class DynamicProxyManager
	{
		private static readonly object _lock = new object();
		/// <summary>
		/// Created once per process; its constructor scans the proxy type assemblies, so every
		/// factory reuses that one scan.
		/// </summary>
		private static readonly ICodeGenerationModifier _codeGenerationModifier = new ProxyTypesImporter();

		private DynamicProxyManager()
		{
		}

		public static DynamicProxy GetProxy(EndpointLocator endpointLocator, PolicyProtectionRequirementsCollection policyProtectionRequirements, IEnumerable<IEndpointConfigurator> endpointConfigurators)
		{
			lock (_lock)
			{
				var proxyFactory = GetFactory(endpointLocator, policyProtectionRequirements);
				ServiceEndpoint endpoint = GetEndpoint(proxyFactory);

				// Configurators must run before CreateProxy so the proxy is built from the changed
				// endpoint; a null sequence counts as none.
				ConfigureEndpoint(endpoint, endpointConfigurators ?? new IEndpointConfigurator[0]);

				try
				{
					return proxyFactory.CreateProxy(endpoint);
				}
				catch (TargetInvocationException e)
				{
					throw new OsciException("An exception occurred when attempting to instantiate the dynamic proxy. See inner exception for details.", e.InnerException);
				}
			}
		}
		
		private static DynamicProxyFactory GetFactory(EndpointLocator endpointLocator, PolicyProtectionRequirementsCollection policyProtectionRequirements)
		{
			WsdlImporter wsdlImporter = WsdlImporterFactory.CreateWsdlImporter(endpointLocator.Metadata.CreateMetadataSet(), policyProtectionRequirements);
			return new DynamicProxyFactory(wsdlImporter, endpointLocator.SelectedEndpoint.Service, endpointLocator.SelectedEndpoint.Port, _codeGenerationModifier);
		}
		
		private static ServiceEndpoint GetEndpoint(DynamicProxyFactory proxyFactory)
		{
			return proxyFactory.Endpoint;
		}

		private static void ConfigureEndpoint(ServiceEndpoint endpoint, IEnumerable<IEndpointConfigurator> configurators)
		{
			foreach (IEndpointConfigurator configurator in configurators)
			{
				configurator.Configure(endpoint);
			}
		}
	}
}
