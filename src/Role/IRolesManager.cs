/*
 * Declares read access to roles under a publisher: a paged listing, a lighter id-and-name listing
 * for suggestions, and single lookup by id. Every call takes the publisher id next to the request,
 * so callers must supply both.
 */
using Core.Contracts;
using PublisherBackend.UserManagement.Role.Models;
using PublisherBackend.UserManagement.Role.Requests;

namespace PublisherBackend.UserManagement.Role;

/// <summary>
/// Role ids are strings here, unlike the Guid user ids in the users contract, which is why role
/// suggestions come back as IdName&lt;string&gt;.
/// </summary>
public interface IRolesManager
{
    /// <summary>
    /// Retrieve roles list
    /// </summary>
    /// <param name="request">Page request</param>
    /// <param name="publisherId"></param>
    /// <param name="ct">Cancellation token</param>
    /// <returns>Roles</returns>
    public Task<IPageableReadOnlyCollection<RoleInfo>> GetAsync(GetRolesPageRequest request, Guid publisherId,
        CancellationToken ct = default);

    /// <summary>
    /// Retrieve roles list in suggestable form
    /// </summary>
    /// <param name="request">Page request</param>
    /// <param name="publisherId"></param>
    /// <param name="ct">Cancellation token</param>
    /// <returns>Roles</returns>
    public Task<IPageableReadOnlyCollection<IdName<string>>> GetSuggestAsync(GetRolesPageRequest request,
        Guid publisherId, CancellationToken ct = default);

    /// <summary>
    /// Get role by id
    /// </summary>
    /// <param name="id">Role id</param>
    /// <param name="publisherId"></param>
    /// <param name="ct">Cancellation token</param>
    /// <returns>Role</returns>
    public Task<RoleInfo> GetAsync(string id, Guid publisherId, CancellationToken ct = default);
}
