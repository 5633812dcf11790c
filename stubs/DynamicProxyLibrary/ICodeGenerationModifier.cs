// Replacement for the outside dynamic WCF proxy library: the hook that changes the generated proxy
// code before it is compiled.
using System.CodeDom;
using System.Collections.Generic;
using System.Reflection;

namespace DynamicProxyLibrary
{
	public interface ICodeGenerationModifier
	{
		/// <summary>Changes the generated code before it is compiled.</summary>
		void ModifyCodeGeneration(CodeCompileUnit codeCompileUnit);

		/// <summary>Assemblies the generated code is compiled against.</summary>
		IEnumerable<Assembly> ReferencedAssemblies { get; }
	}
}
