/*
 * Declares user administration for one publisher: paged and suggestion listings, lookup by Guid id
 * or by user name, creation, update, deletion, adding and removing roles by name, and two-factor
 * setup and PIN checks. Every method also takes the publisher id, so a user is addressed as a
 * publisher and user pair. Reads and two-factor calls accept a cancellation token; the write
 * methods take none.
 */
using Core.Contracts;
using PublisherBackend.UserManagement.User.Models;
using PublisherBackend.UserManagement.User.Requests;

namespace PublisherBackend.UserManagement.User;

/// <summary>
/// Get is overloaded on Guid versus string, so passing a user name selects the name lookup rather
/// than the id lookup.
/// </summary>
public interface IUsersManager
{
    /// <summary>
    /// Retrieve users list
    /// </summary>
    /// <param name="request">Page request</param>
    /// <param name="ct">Cancellation token</param>
    /// <returns>User</returns>
    public Task<IPageableReadOnlyCollection<UserInfo>> Get(GetUsersPageRequest request, Guid publisherId,
        CancellationToken ct = default);

    /// <summary>
    /// Get user by id
    /// </summary>
    /// <param name="userId">User id</param>
    /// <param name="ct">Cancellation token</param>
    /// <returns>User</returns>
    public Task<UserInfo> Get(Guid userId, Guid publisherId, CancellationToken ct = default);

    /// <summary>
    /// Get user by userName
    /// </summary>
    /// <param name="userName">User unique userName</param>
    /// <param name="ct">Cancellation token</param>
    /// <returns>User</returns>
    public Task<UserInfo> Get(string userName, Guid publisherId, CancellationToken ct = default);

    /// <summary>
    /// Retrieve users list
    /// </summary>
    /// <param name="request">Page request</param>
    /// <param name="publisherId"></param>
    /// <param name="ct">Cancellation token</param>
    /// <returns>User</returns>
    public Task<IPageableReadOnlyCollection<IdName>> GetSuggest(GetUsersPageRequest request, Guid publisherId,
        CancellationToken ct = default);

    /// <summary>
    /// Create a new user
    /// </summary>
    /// <param name="request">Create request</param>
    /// <returns>User</returns>
    public Task<UserInfo> Create(CreateUserRequest request, Guid publisherId);

    /// <summary>
    /// Update a user
    /// </summary>
    /// <param name="userId">Updateable user id</param>
    /// <param name="request">Update request</param>
    /// <param name="publisherId"></param>
    /// <returns>User</returns>
    public Task<UserInfo> Update(Guid userId, UpdateUserRequest request, Guid publisherId);

    /// <summary>
    /// Delete a user
    /// </summary>
    /// <param name="userId">Deletable user id</param>
    /// <param name="publisherId"></param>
    public Task Delete(Guid userId, Guid publisherId);

    /// <summary>
    /// Roles are passed by name as strings, the same form EnsureRolesExists checks, and the call
    /// returns a UserInfo.
    /// </summary>
    public Task<UserInfo> AddRolesToUser(Guid userId, IEnumerable<string> roles, Guid publisherId);

    /// <summary>
    /// Takes the same name-based role list as AddRolesToUser and also returns a UserInfo.
    /// </summary>
    public Task<UserInfo> RemoveRolesFromUser(Guid userId, IEnumerable<string> roles, Guid publisherId);

    /// <summary>
    /// The two-factor methods key on publisher id and user name, not user id; the publisher name is
    /// an extra input used only here, and the result is raw bytes.
    /// </summary>
    public Task<byte[]> GenerateQrFor2FAAsync(Guid publisherId, string userName, string publisherName,
        CancellationToken ct);

    /// <summary>
    /// Takes the PIN as a string, keyed by the same publisher id and user name as the QR call, and
    /// reports validity as a bool.
    /// </summary>
    public Task<bool> CheckIfPinFor2FAIsValidAsync(Guid publisherId, string userName, string pin,
        CancellationToken ct);

    /// <summary>
    /// Returns a bool for whether a two-factor secret code is held for this publisher and user name
    /// pair.
    /// </summary>
    public Task<bool> CheckIfUserHasSecretCodeFor2FAAsync(Guid publisherId, string userName, CancellationToken ct);
}
