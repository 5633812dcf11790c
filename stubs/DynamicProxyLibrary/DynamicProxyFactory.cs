// Replacement for the outside dynamic WCF proxy library: imports a service's WSDL, generates the
// contract, client and message classes for one port, compiles them in memory and creates clients.
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Text;
using System.Web.Services.Description;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.CSharp;

namespace DynamicProxyLibrary
{
	public class DynamicProxyFactory
	{
		private readonly Type _clientType;

		/// <param name="importer">The importer, with its policy import extensions, that reads the WSDL.</param>
		/// <param name="serviceName">The wsdl:service that holds the port.</param>
		/// <param name="portName">The wsdl:port whose endpoint the proxies talk to.</param>
		/// <param name="codeGenerationModifier">Changes the generated code and names the assemblies it needs.</param>
		public DynamicProxyFactory(WsdlImporter importer, string serviceName, string portName, ICodeGenerationModifier codeGenerationModifier)
		{
			importer.WsdlImportExtensions.Add(new Soap12BindingImporter());
			Endpoint = ImportEndpoint(importer, serviceName, portName);

			var generator = new ServiceContractGenerator();
			generator.GenerateServiceContractType(Endpoint.Contract);
			CodeCompileUnit unit = generator.TargetCompileUnit;
			AddMessageClasses(importer, unit);
			if (codeGenerationModifier != null)
				codeGenerationModifier.ModifyCodeGeneration(unit);
			_clientType = Compile(unit, codeGenerationModifier).GetTypes()
				.First(t => t.BaseType != null && t.BaseType.IsGenericType && t.BaseType.GetGenericTypeDefinition() == typeof(ClientBase<>));
		}

		/// <summary>
		/// The imported endpoint of the port; its binding and address are used by CreateProxy.
		/// </summary>
		public ServiceEndpoint Endpoint { get; private set; }

		public DynamicProxy CreateProxy(ServiceEndpoint endpoint)
		{
			var client = Activator.CreateInstance(_clientType, endpoint.Binding, endpoint.Address);
			var clientEndpoint = (ServiceEndpoint)_clientType.GetProperty("Endpoint").GetValue(client, null);
			foreach (OperationDescription operation in clientEndpoint.Contract.Operations)
			{
				Unwrap(operation);
				operation.Behaviors.Add(new EmptyReplyBehavior());
			}
			return new DynamicProxy(client, clientEndpoint);
		}

		private static ServiceEndpoint ImportEndpoint(WsdlImporter importer, string serviceName, string portName)
		{
			importer.ImportAllContracts();
			foreach (System.Web.Services.Description.ServiceDescription wsdl in importer.WsdlDocuments)
			{
				foreach (Service service in wsdl.Services)
				{
					if (service.Name != serviceName)
						continue;
					foreach (Port port in service.Ports)
					{
						if (port.Name == portName)
							return importer.ImportEndpoint(port);
					}
				}
			}
			throw new ArgumentException(string.Format("The metadata has no port {0} in service {1}.", portName, serviceName));
		}

		/// <summary>
		/// Adds the XmlSerializer classes of the elements that the operations' message parts name
		/// (Mono's generator leaves them out).
		/// </summary>
		private static void AddMessageClasses(WsdlImporter importer, CodeCompileUnit unit)
		{
			var schemas = new XmlSchemas();
			foreach (System.Xml.Schema.XmlSchema schema in importer.XmlSchemas.Schemas())
				schemas.Add(schema);
			foreach (System.Web.Services.Description.ServiceDescription wsdl in importer.WsdlDocuments)
				schemas.Add(wsdl.Types.Schemas);
			schemas.Compile(null, false);
			var schemaImporter = new XmlSchemaImporter(schemas);
			var exporter = new XmlCodeExporter(unit.Namespaces[0], unit);
			var exported = new System.Collections.Generic.HashSet<XmlQualifiedName>();
			foreach (System.Web.Services.Description.ServiceDescription wsdl in importer.WsdlDocuments)
			{
				foreach (System.Web.Services.Description.Message message in wsdl.Messages)
				{
					foreach (MessagePart part in message.Parts)
					{
						if (!part.Element.IsEmpty && exported.Add(part.Element))
							exporter.ExportTypeMapping(schemaImporter.ImportTypeMapping(part.Element));
					}
				}
			}
		}

		private static System.Reflection.Assembly Compile(CodeCompileUnit unit, ICodeGenerationModifier modifier)
		{
			var parameters = new CompilerParameters { GenerateInMemory = true };
			parameters.ReferencedAssemblies.AddRange(new[] { "System.dll", "System.Xml.dll", "System.ServiceModel.dll", "System.Runtime.Serialization.dll" });
			if (modifier != null)
			{
				// The modifier's assemblies are referenced by their location, as the compiler
				// knows only the framework's assemblies by name.
				foreach (var assembly in modifier.ReferencedAssemblies)
				{
					unit.ReferencedAssemblies.Remove(assembly.ManifestModule.Name);
					parameters.ReferencedAssemblies.Add(assembly.Location);
				}
			}
			using (var provider = new CSharpCodeProvider())
			{
				CompilerResults results = provider.CompileAssemblyFromDom(parameters, unit);
				if (results.Errors.HasErrors)
				{
					var errors = new StringBuilder("The generated proxy does not compile:");
					foreach (CompilerError error in results.Errors)
						errors.AppendLine().Append(error);
					throw new InvalidOperationException(errors.ToString());
				}
				return results.CompiledAssembly;
			}
		}

		/// <summary>
		/// Sends and reads each message part as the element the WSDL names, without an operation
		/// wrapper (Mono's client would wrap it otherwise).
		/// </summary>
		private static void Unwrap(OperationDescription operation)
		{
			foreach (MessageDescription message in operation.Messages)
			{
				message.Body.WrapperName = null;
				message.Body.WrapperNamespace = null;
			}
		}

		/// <summary>
		/// Reads a reply with an empty body as no result (Mono's formatter fails on it).
		/// </summary>
		private class EmptyReplyBehavior : IOperationBehavior, IClientMessageFormatter
		{
			private IClientMessageFormatter _formatter;

			public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation)
			{
				_formatter = clientOperation.Formatter;
				clientOperation.Formatter = this;
			}

			public object DeserializeReply(System.ServiceModel.Channels.Message message, object[] parameters)
			{
				return message.IsEmpty ? null : _formatter.DeserializeReply(message, parameters);
			}

			public System.ServiceModel.Channels.Message SerializeRequest(MessageVersion messageVersion, object[] parameters)
			{
				return _formatter.SerializeRequest(messageVersion, parameters);
			}

			public void AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection bindingParameters)
			{
			}

			public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation)
			{
			}

			public void Validate(OperationDescription operationDescription)
			{
			}
		}

		/// <summary>
		/// Gives a SOAP 1.2 port a SOAP 1.2 binding with WS-Addressing 1.0 (Mono's importer turns it
		/// into a SOAP 1.1 BasicHttpBinding).
		/// </summary>
		private class Soap12BindingImporter : IWsdlImportExtension
		{
			public void BeforeImport(ServiceDescriptionCollection wsdlDocuments, System.Xml.Schema.XmlSchemaSet xmlSchemas, System.Collections.Generic.ICollection<XmlElement> policy)
			{
			}

			public void ImportContract(WsdlImporter importer, WsdlContractConversionContext context)
			{
			}

			public void ImportEndpoint(WsdlImporter importer, WsdlEndpointConversionContext context)
			{
				if (context.WsdlBinding.Extensions.OfType<System.Web.Services.Description.Soap12Binding>().Any())
				{
					context.Endpoint.Binding = new CustomBinding(
						new TextMessageEncodingBindingElement(MessageVersion.Soap12WSAddressing10, Encoding.UTF8),
						IsHttps(context) ? new HttpsTransportBindingElement() : new HttpTransportBindingElement());
				}
			}

			private static bool IsHttps(WsdlEndpointConversionContext context)
			{
				// The binding is imported once without a port, then once for each port.
				return context.Endpoint.Address != null && context.Endpoint.Address.Uri.Scheme == Uri.UriSchemeHttps;
			}
		}
	}
}
