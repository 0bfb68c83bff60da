/*
 * Checks that each requested role name exists by comparing the count of matching rows with the
 * count of requested names.
 */
using Microsoft.EntityFrameworkCore;
using PublisherBackend.Storage.Models;

namespace PublisherBackend.UserManagement.Extensions;

public static class RolesQueryableExtensions
{
    public static async Task<bool> EnsureRolesExists(this IQueryable<Storage.Models.Role> source, IEnumerable<string> roles, CancellationToken ct = default)
    {
        // Duplicates break the equality: names "a","a" with one matching row give 1 != 2, so
        // false, while an empty list gives 0 == 0, so true.
        return await source
                   .Where(r => roles.Contains(r.Name))
                   .CountAsync(ct)
               == roles.Count();
    }
}
