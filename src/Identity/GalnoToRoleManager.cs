/*
 * Identity's role manager for the publisher roles.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;

namespace PublisherBackend.UserManagement.Identity;

/// <summary>
/// Adds nothing to RoleManager, so creation, validation and name normalization of roles follow
/// Identity's rules.
/// </summary>
public class GalnoToRoleManager : RoleManager<Storage.Models.Role>
{
    /// <summary>
    /// Every argument is handed to the base unchanged.
    /// </summary>
    public GalnoToRoleManager(
        IRoleStore<Storage.Models.Role> store,
        IEnumerable<IRoleValidator<Storage.Models.Role>> roleValidators,
        ILookupNormalizer keyNormalizer,
        IdentityErrorDescriber errors,
        ILogger<RoleManager<Storage.Models.Role>> logger)
        : base(store, roleValidators, keyNormalizer, errors, logger)
    {
    }
}
