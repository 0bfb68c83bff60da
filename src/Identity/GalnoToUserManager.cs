/*
 * Identity's user manager for the publisher users.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace PublisherBackend.UserManagement.Identity;

/// <summary>
/// Adds nothing to UserManager; password hashing, user and password validation and name
/// normalization are Identity's own.
/// </summary>
public class GalnoToUserManager : UserManager<Storage.Models.User>
{
    /// <summary>
    /// Every argument goes to the base unchanged; the service provider lets the base resolve the
    /// token providers named in the options.
    /// </summary>
    public GalnoToUserManager(
        IUserStore<Storage.Models.User> store,
        IOptions<IdentityOptions> optionsAccessor,
        IPasswordHasher<Storage.Models.User> passwordHasher,
        IEnumerable<IUserValidator<Storage.Models.User>> userValidators,
        IEnumerable<IPasswordValidator<Storage.Models.User>> passwordValidators,
        ILookupNormalizer keyNormalizer,
        IdentityErrorDescriber errors,
        IServiceProvider services,
        ILogger<UserManager<Storage.Models.User>> logger)
        : base(store, optionsAccessor, passwordHasher, userValidators, passwordValidators, keyNormalizer, errors,
            services, logger)
    {
    }
}
