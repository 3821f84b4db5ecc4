/*
 * Computes an order-sensitive hash over a sequence's items.
 */
using System.Collections.Generic;

public static class _Objects_IEnumerable_T_Extensions {
	public static int GetCollectionHashCode<T>(this IEnumerable<T> This) {
		unchecked {
			var hashCode = 757_602_046;
			foreach(var item in This) {
				// Null items add 0 and unchecked wraps on overflow, so a single null item yields
				// 2,010,826,946.
				hashCode = hashCode * 31 + (item == null ? 0 : item.GetHashCode());
			}
			return hashCode;
		}
	}
}
