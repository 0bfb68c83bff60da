/*
 * Stand-in for the token service's cache of users allowed to get tokens. It keeps, in the host's
 * IMemoryCache, an entry per e-mail holding the role names the access was allowed under.
 */
using Microsoft.Extensions.Caching.Memory;

namespace PublisherBackend.TokenManagement;

public interface ICachedTokenUserManager
{
    Task RemoveUserFromAllowedCache(string email);

    Task RemoveUserFromAllowedCacheIfNotInRoles(string email, IEnumerable<string> roles);
}

public class CachedTokenUserManager : ICachedTokenUserManager
{
    private readonly IMemoryCache _cache;

    public CachedTokenUserManager(IMemoryCache cache)
    {
        _cache = cache;
    }

    public Task RemoveUserFromAllowedCache(string email)
    {
        _cache.Remove(email);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Drops the entry when one of the role names it was allowed under is not among the given roles.
    /// </summary>
    public Task RemoveUserFromAllowedCacheIfNotInRoles(string email, IEnumerable<string> roles)
    {
        if (_cache.TryGetValue<IEnumerable<string>>(email, out var allowedRoles) && allowedRoles!.Except(roles).Any())
            _cache.Remove(email);
        return Task.CompletedTask;
    }
}
