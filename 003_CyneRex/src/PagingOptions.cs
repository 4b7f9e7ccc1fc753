/*
 * Holds one page request for a query of T: page size, starting offset and the ordering function
 * that ApplyPaging applies before skipping and taking.
 */
using System;



using System.Linq;



using System.ComponentModel.DataAnnotations;

internal sealed class PagingOptions<T>

{

    private ushort pageSize;



    private uint offset;



    private Func<IQueryable<T>, IOrderedQueryable<T>> orderBy;



    /// <summary>
    /// The range is only checked by DataAnnotations validation; the setter itself accepts 0 too.
    /// </summary>
    [Range(1, ushort.MaxValue)]

    public ushort PageSize

    {

        get

        {

            return pageSize;

        }

        set

        {

            pageSize = value;

        }

    }



    public uint GetOffset()

    {

        return offset;

    }



    public void SetOffset(uint value)

    {

        offset = value;

    }



    public Func<IQueryable<T>, IOrderedQueryable<T>> GetOrderBy()

    {

        return orderBy;

    }



    public void SetOrderBy(Func<IQueryable<T>, IOrderedQueryable<T>> value)

    {

        orderBy = value;

    }

}
