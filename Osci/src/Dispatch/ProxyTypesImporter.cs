/*
 * Changes the code generated from WSDL so that it uses existing .NET types instead of generating
 * its own. The constructor collects every exported type, its namespace and its assembly from
 * ProxyTypesInfo.ProxyTypeAssemblies. ModifyCodeGeneration then deletes generated declarations
 * that match those types by XML namespace and name, references the assemblies, and imports the
 * namespaces so the generated code binds to the existing types.
 */
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DynamicProxyLibrary;
using Osci.Messaging.Core;

namespace Osci.Dispatch
{
	internal class ProxyTypesImporter : ICodeGenerationModifier
	{
		private readonly List<System.Type> _proxyTypes = new List<System.Type>();
		private readonly List<string> _proxyNamespaces = new List<string>();
		private readonly List<System.Reflection.Assembly> _referencedAssemblies = new List<System.Reflection.Assembly>();

		public ProxyTypesImporter()
		{
			foreach (Assembly assembly in ProxyTypesInfo.ProxyTypeAssemblies)
			{
				AddReferencedAssembly(assembly);
				
				foreach (System.Type type in assembly.GetExportedTypes())
				{
					AddProxyType(type);
					AddProxyTypeNamespace(type);
				}
			}
		}

		private void AddProxyType(System.Type proxyType)
		{
			_proxyTypes.Add(proxyType);
		}

		private void AddReferencedAssembly(System.Reflection.Assembly assembly)
		{
			_referencedAssemblies.Add(assembly);
		}

		private void AddProxyTypeNamespace(System.Type proxyType)
		{
			string @namespace = proxyType.Namespace;
			// Namespaces are kept without duplicates because each one becomes a single using
			// import.
			if (!_proxyNamespaces.Contains(@namespace))
			{
				_proxyNamespaces.Add(@namespace);
			}
		}
		
		#region ICodeGenerationModifier Members

		public void ModifyCodeGeneration(CodeCompileUnit codeCompileUnit)
		{
			// Only the first namespace of the compile unit is searched, and only it receives the
			// imports.
			CodeNamespace mainNamespace = codeCompileUnit.Namespaces[0];

			foreach (System.Type type in _proxyTypes)
			{
				CodeTypeDeclaration typeDeclaration = FindTypeDeclaration(mainNamespace, type);
				if (typeDeclaration != null)
				{
					mainNamespace.Types.Remove(typeDeclaration);
				}
			}

			foreach (Assembly referencedAssembly in _referencedAssemblies)
			{
				// The reference added is the manifest module's file name, such as "Foo.dll", not a
				// path.
				codeCompileUnit.ReferencedAssemblies.Add(referencedAssembly.ManifestModule.Name);
			}

			foreach (string @namespace in _proxyNamespaces)
			{
				mainNamespace.Imports.Add( new CodeNamespaceImport(@namespace) );	
			}
		}

		public IEnumerable<System.Reflection.Assembly> ReferencedAssemblies
		{
			get { return _referencedAssemblies; }
		}

		#endregion

		private static CodeTypeDeclaration FindTypeDeclaration(CodeNamespace mainNamespace, System.Type proxyType)
		{
			// Every exported proxy type must carry XmlTypeAttribute; otherwise First throws
			// InvalidOperationException.
			var xmlTypeAttribute = (System.Xml.Serialization.XmlTypeAttribute)proxyType.GetCustomAttributes(typeof(System.Xml.Serialization.XmlTypeAttribute), false).First();

			string @namespace = xmlTypeAttribute.Namespace;
			// An empty TypeName falls back to the CLR name. For example, [XmlType(Namespace =
			// "urn:a")] class Foo is matched against a generated declaration named Foo whose
			// XmlType Namespace is "urn:a".
			string name = string.IsNullOrEmpty(xmlTypeAttribute.TypeName) ? proxyType.Name : xmlTypeAttribute.TypeName;
			
			return FindTypeDeclaration(mainNamespace, @namespace, name);
		}

		private static CodeTypeDeclaration FindTypeDeclaration(CodeNamespace mainNamespace, string @namespace, string name)
		{
			foreach (CodeTypeDeclaration typeDeclaration in mainNamespace.Types)
			{
				foreach (CodeAttributeDeclaration attribute in typeDeclaration.CustomAttributes)
				{
					if (IsXmlTypeAttribute(attribute))
					{
						string attrNamespace = GetNamespace(attribute);

						// The declaration's name is compared, not the TypeName in the generated
						// attribute. A generated XmlType without a Namespace argument yields null
						// and matches only a proxy type whose namespace is also null.
						if (attrNamespace == @namespace && typeDeclaration.Name == name)
						{
							return typeDeclaration;
						}
					}
				}
			}
			
			return null;
		}

		static bool IsXmlTypeAttribute(CodeAttributeDeclaration attribute)
		{
			// An attribute is recognised only when its type is written with the full name
			// System.Xml.Serialization.XmlTypeAttribute.
			return attribute.AttributeType.BaseType == typeof(System.Xml.Serialization.XmlTypeAttribute).FullName;
		}

		static string GetNamespace(CodeAttributeDeclaration attribute)
		{
			foreach (CodeAttributeArgument argument in attribute.Arguments)
			{
				if (argument.Name == "Namespace")
				{
					var expression = argument.Value as CodePrimitiveExpression;
					// Only a literal value counts; any other expression is treated as having no
					// namespace.
					return expression == null ? null : expression.Value.ToString();
				}
			}
			
			return null;
		}
	}
}
