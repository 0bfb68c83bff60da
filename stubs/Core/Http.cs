/*
 * Stand-in for the maker's shared library Core (Core.Contracts.Http and
 * Core.Storage.EntityFrameworkCore.Http): paging and sorting options, and the EF Core queries that
 * apply them.
 */
using System.Linq.Expressions;
using Core.Contracts;
using Core.Contracts.Http;
using Microsoft.EntityFrameworkCore;

namespace Core.Contracts.Http
{
    public enum SortOptionsDirection
    {
        Asc,
        Desc
    }

    public interface IPagingOptions
    {
        uint Page { get; }

        uint? PageCount { get; }

        uint MinPageCount { get; }

        uint MaxPageCount { get; }

        uint DefaultPageCount { get; }
    }

    public interface IQueryableSortOptions<T, TSort>
    {
        IOrderedQueryable<T> SortQueryable(IQueryable<T> source);
    }
}

namespace Core.Storage.EntityFrameworkCore.Http
{
    public static class QueryableExtensions
    {
        /// <summary>
        /// TotalCount counts every matching row; Page counts from 0 and the page size is PageCount,
        /// or DefaultPageCount, held within MinPageCount..MaxPageCount.
        /// </summary>
        public static async Task<IPageableReadOnlyCollection<T>> ToPageableReadOnlyCollectionAsync<T>(
            this IQueryable<T> source, IPagingOptions options, CancellationToken ct = default)
        {
            var size = Math.Clamp(options.PageCount ?? options.DefaultPageCount, options.MinPageCount, options.MaxPageCount);
            var totalCount = await source.CountAsync(ct);
            var items = await source.Skip((int)(options.Page * size)).Take((int)size).ToListAsync(ct);
            return new PageableReadOnlyCollection<T>(totalCount, items);
        }

        public static IOrderedQueryable<T> SortWithOptions<T, TSort>(this IQueryable<T> source,
            IQueryableSortOptions<T, TSort> options) => options.SortQueryable(source);

        public static IOrderedQueryable<T> OrderByWithOrderDirection<T, TKey>(this IQueryable<T> source,
            Expression<Func<T, TKey>> keySelector, SortOptionsDirection direction) =>
            direction == SortOptionsDirection.Desc ? source.OrderByDescending(keySelector) : source.OrderBy(keySelector);
    }
}
