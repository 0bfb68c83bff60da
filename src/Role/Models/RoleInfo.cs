/*
 * Flattens a stored role into a RoleInfo summary, rejecting null input through Check. The role
 * name serves as the id, as everywhere in the roles contract.
 */
using Core.Extensions;

namespace PublisherBackend.UserManagement.Role.Models;

/// <exclude />
public record RoleInfo(
    string Id,
    Guid PublisherId,
    DateTime CreatedAt,
    string Name);

/// <exclude />
public static class RoleInfoMapper
{
    public static RoleInfo Map(PublisherBackend.Storage.Models.Role role)
    {
        Check.NotNull(role, nameof(role));

        return new RoleInfo(role.Name!, role.PublisherId, role.CreatedAt, role.Name!);
    }
}
