/*
 * Marks a field or property as an OSCI header. The reflector uses the member name when Name is
 * null and the OSCI transport namespace when Namespace is null.
 */
using System;

namespace Osci.MessageMapping
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
	internal sealed class OsciMessageHeaderAttribute : Attribute
	{
		public string Name { get; set; }
		public string Namespace { get; set; }
		public bool IsCollection { get; set; }
	}
}
