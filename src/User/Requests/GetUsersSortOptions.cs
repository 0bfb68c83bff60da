/*
 * Lists the fields a users page request can be sorted by: creation time, name or email.
 */
namespace PublisherBackend.UserManagement.User.Requests;

public enum GetUsersSortOptions
{
    CreatedAt,
    Name,
    Email
}
