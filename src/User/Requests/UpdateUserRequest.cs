/*
 * Carries the name, e-mail, password and roles sent to update a user.
 */
namespace PublisherBackend.UserManagement.User.Requests;

public record UpdateUserRequest(string Name, string Email, string Password, string[] Roles);
