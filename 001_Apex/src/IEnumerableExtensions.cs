/*
 * Adds ForEach to any sequence, invoking the action on each item in enumeration order.
 */
using System.Collections.Generic;
using System;

public static class IEnumerableExtensions
{
	public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
	{
		foreach(var item in items)
		{
			action.Invoke(item);
		}
	}
}
