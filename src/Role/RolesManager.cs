/*
 * Reads a publisher's roles through the role manager: pages of full role summaries, pages of
 * name-only suggestions, and single roles looked up by name. Every query is first restricted to
 * the given publisher id, so roles of other publishers are never returned. Both page methods share
 * the same optional, case-insensitive name filter.
 */
using Core.Contracts;
using Core.Contracts.Http;
using Core.Exceptions;
using Core.Storage.EntityFrameworkCore.Http;
using PublisherBackend.Storage;
using PublisherBackend.Storage.Models;
using PublisherBackend.UserManagement.Role.Models;
using PublisherBackend.UserManagement.Role.Requests;
using PublisherBackend.UserManagement.Extensions;
using Microsoft.EntityFrameworkCore;
using PublisherBackend.UserManagement.Identity;

namespace PublisherBackend.UserManagement.Role;

///	<exclude />
public class RolesManager : IRolesManager
{
    private readonly GalnoToRoleManager _roleManager;

    public RolesManager(GalnoToRoleManager roleManager)
    {
        _roleManager = roleManager;
    }

    public async Task<IPageableReadOnlyCollection<RoleInfo>> GetAsync(
        GetRolesPageRequest request,
        Guid publisherId,
        CancellationToken ct)
    {
        var q = _roleManager.Roles
            .Where(x => x.PublisherId == publisherId)
            .AsQueryable();

        // A null, empty or whitespace name skips filtering. Otherwise ILike, PostgreSQL's
        // case-insensitive LIKE, matches the fragment anywhere in the name, so "edit" finds
        // "Editor".
        if (!string.IsNullOrWhiteSpace(request.Name))
        {
            q = q.Where(o => EF.Functions.ILike(o.Name!, $"%{request.Name}%"));
        }

        // Roles are ordered newest first before paging, so each page is a slice by creation time.
        // The result is then repackaged as a new collection built from the page's total count and
        // items.
        var page = await q
            .OrderByDescending(role => role.CreatedAt)
            .Select(role => RoleInfoMapper.Map(role))
            .ToPageableReadOnlyCollectionAsync(request, ct);

        //NOTE: не сработал прямой Expression
        return new PageableReadOnlyCollection<RoleInfo>(page.TotalCount, page.Items);
    }

    public async Task<IPageableReadOnlyCollection<IdName<string>>> GetSuggestAsync(GetRolesPageRequest request,
        Guid publisherId,
        CancellationToken ct)
    {
        var q = _roleManager.Roles
            .Where(x => x.PublisherId == publisherId)
            .AsQueryable();

        if (!string.IsNullOrWhiteSpace(request.Name))
        {
            q = q.Where(o => EF.Functions.ILike(o.Name!, $"%{request.Name}%"));
        }

        // The role name serves as both the id and the label, which matches the single-role lookup
        // that takes a name as its id.
        var page = await q.Select(o => new IdName<string>
        {
            Id = o.Name!,
            Name = o.Name!
        }).ToPageableReadOnlyCollectionAsync(request, ct);

        //NOTE: не сработал прямой Expression
        return new PageableReadOnlyCollection<IdName<string>>(page.TotalCount, page.Items);
    }

    /// <summary>
    /// The id here is the role name. A role that does not exist and a role owned by another
    /// publisher both raise NotFoundException.
    /// </summary>
    public async Task<RoleInfo> GetAsync(string id, Guid publisherId, CancellationToken ct = default)
    {
        var role = await _roleManager.Roles.FirstOrDefaultAsync(o => o.Name == id && o.PublisherId == publisherId, ct);
        if (role == null)
            throw new NotFoundException();

        return RoleInfoMapper.Map(role);
    }
}
