/*
 * Asks to clear the two-factor secret of the user with this user name under this publisher.
 */
using MediatR;

namespace PublisherBackend.UserManagement.Contracts.SecretCodeFor2FA.DeleteSecretCode;

public record Command(Guid PublisherId, string UserName) : IRequest;
