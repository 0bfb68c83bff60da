/*
 * Describes a filtered, paged user query. Page and PageCount, with fixed bounds, satisfy
 * IPagingOptions. SortQueryable turns SortBy and SortDirection into an ordered query over User.
 */
using System.Linq;
using Core.Contracts.Http;
using Core.Storage.EntityFrameworkCore.Http;

namespace PublisherBackend.UserManagement.User.Requests;

using PublisherBackend.Storage.Models;

public class GetUsersPageRequest
    : IPagingOptions,
        IQueryableSortOptions<User, GetUsersSortOptions>
{
    public uint Page { get; set; }

    public uint? PageCount { get; set; }

    /// <summary>
    /// These are get-only limits: page sizes run from 1 to 100, with 10 as the default.
    /// </summary>
    public uint MinPageCount { get; } = 1;
    public uint MaxPageCount { get; } = 100;
    public uint DefaultPageCount { get; } = 10;

    public string Name { get; set; }

    public string[] Roles { get; set; }

    public string Email { get; set; }

    public GetUsersSortOptions SortBy { get; set; }

    public SortOptionsDirection? SortDirection { get; set; }

    public IOrderedQueryable<User> SortQueryable(IQueryable<User> source)
    {
        // CreatedAt, and any SortBy value not listed, orders by CreatedAt. A null SortDirection
        // always means ascending.
        switch (SortBy)
        {
            case GetUsersSortOptions.Name:
                return source.OrderByWithOrderDirection(o => o.Name, SortDirection ?? SortOptionsDirection.Asc);
            case GetUsersSortOptions.Email:
                return source.OrderByWithOrderDirection(o => o.Email, SortDirection ?? SortOptionsDirection.Asc);
            case GetUsersSortOptions.CreatedAt:
            default:
                return source.OrderByWithOrderDirection(o => o.CreatedAt, SortDirection ?? SortOptionsDirection.Asc);
        }
    }
}
