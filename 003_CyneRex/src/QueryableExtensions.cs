/*
 * Orders, skips the offset and takes one page; returns null when no ordering is set.
 */
using System.Linq;

internal static class QueryableExtensions

{

    public static IQueryable<T> ApplyPaging<T>(this IQueryable<T> source, PagingOptions<T> query)

    {

        return query.GetOrderBy()?.Invoke(source).Skip((int)query.GetOffset()).Take(query.PageSize);

    }

}
