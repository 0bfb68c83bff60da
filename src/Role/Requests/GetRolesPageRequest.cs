/*
 * Describes a paged role query with an optional name filter, within the page-size bounds of the
 * users page request.
 */
using Core.Contracts.Http;

namespace PublisherBackend.UserManagement.Role.Requests;

public class GetRolesPageRequest : IPagingOptions
{
    public uint Page { get; set; }

    public uint? PageCount { get; set; }

    public uint MinPageCount { get; } = 1;
    public uint MaxPageCount { get; } = 100;
    public uint DefaultPageCount { get; } = 10;

    public string? Name { get; set; }
}
