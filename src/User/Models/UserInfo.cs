/*
 * Flattens a stored user and a separately supplied array of role names into a UserInfo summary,
 * rejecting null input through Check before any field is copied.
 */
using Core.Extensions;
using PublisherBackend.Storage.Models;

namespace PublisherBackend.UserManagement.User.Models;

/// <exclude />
public record UserInfo(
    Guid Id,
    Guid PublisherId,
    DateTime CreatedAt,
    DateTime UpdatedAt,
    string Name,
    string Email,
    string[] Roles);

/// <exclude />
public static class UserInfoMapper
{
    public static UserInfo Map(PublisherBackend.Storage.Models.User user, string[] roles)
    {
        Check.NotNull(user, nameof(user));
        Check.NotNull(roles, nameof(roles));

        // The email is marked non-null with the null-forgiving operator because the record's Email
        // is declared non-nullable.
        return new UserInfo(user.Id, user.PublisherId, user.CreatedAt, user.UpdatedAt, user.Name, user.Email!,
            roles);
    }
}
