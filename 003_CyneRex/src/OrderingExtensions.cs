/*
 * Sorts a sequence by a key in a chosen direction; any value other than Ascending sorts
 * descending, including undefined enum values.
 */
using System;

using System.Collections.Generic;

using System.Linq;



internal static class OrderingExtensions

{

    public static IOrderedEnumerable<TSource> OrderByDirection<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, SortDirection direction)

    {

        return (direction != SortDirection.Ascending) ? source.OrderByDescending(keySelector) : source.OrderBy(keySelector);

    }

}
