using System;

namespace Osci.MessageMapping
{
	/// <summary>
	/// Indicates that a member should receive additional (OSCI- and WS-addressing-) headers.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
	sealed class AdditionalMessageHeadersAttribute : Attribute
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AdditionalMessageHeadersAttribute"/> class.
		/// </summary>
		public AdditionalMessageHeadersAttribute()
		{
		}
	}
}
