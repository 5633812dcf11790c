using System;
using System.Collections.Generic;

namespace NORSAVAN.Common.Extensions
{
	/// <summary>
	/// Extension methods for sequences.
	/// </summary>
	public static class EnumerableExtensions
	{
		/// <summary>
		/// Calls the action for every item, in the order of the sequence.
		/// </summary>
		public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
		{
			foreach (var item in items)
				action(item);
		}
	}
}
