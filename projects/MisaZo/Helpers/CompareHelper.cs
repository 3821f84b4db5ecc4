using System;
using System.Collections.Generic;
using System.Linq;

namespace MisaZo.Helpers
{
	public static class CompareHelper
	{
		public static bool AreEqualCaseInsensitive(string a, string b) => string.Equals(a, b, StringComparison.InvariantCultureIgnoreCase);

		/// <summary>
		/// Pairs each source item with the target item that <paramref name="findTarget"/> gives for it (null for none), then calls
		/// <paramref name="both"/> for each pair, <paramref name="sourceOnly"/> for the source items without one and
		/// <paramref name="targetOnly"/> for the target items that no source item took.
		/// </summary>
		public static void CompareCollections<TSource, TTarget>(
			this IEnumerable<TSource> source,
			IEnumerable<TTarget> target,
			Func<TSource, TTarget> findTarget,
			Action<TSource, TTarget> both,
			Action<TSource> sourceOnly,
			Action<TTarget> targetOnly)
			where TTarget : class
		{
			// A copy, so each target item pairs at most once: a second source item finding an
			// already taken target is reported source-only.
			var remaining = target.ToList();
			// Snapshots, so the callbacks may change either collection.
			foreach (var item in source.ToList())
			{
				var found = findTarget(item);
				if (found != null && remaining.Remove(found))
					both(item, found);
				else
					sourceOnly(item);
			}
			foreach (var item in remaining)
				targetOnly(item);
		}
	}
}
