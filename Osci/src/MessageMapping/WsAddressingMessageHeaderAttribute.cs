/*
 * Marks a field or property as a WS-Addressing header; the reflector uses the member name when
 * Name is null.
 */
using System;

namespace Osci.MessageMapping
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
	internal sealed class WsAddressingMessageHeaderAttribute : Attribute
	{
		public string Name { get; set; }
		public bool IsCollection { get; set; }
	}
}
