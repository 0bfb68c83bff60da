/*
 * Defines the create-user payload and its validator. The name must be present, the password must
 * be at least 8 characters, and the e-mail must match a pattern. Async database queries reject an
 * e-mail already used in the publisher and roles not found.
 */
using System;
using System.Linq;
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using PublisherBackend.ConfigHub.Client.PublisherId;
using PublisherBackend.Storage;
using PublisherBackend.UserManagement.Extensions;
using Core.Extensions;

namespace PublisherBackend.UserManagement.User.Requests;

public record CreateUserRequest(string Name, string Email, string Password, string[] Roles)
{
    /// <summary>
    /// Sits outside the positional parameters and must be assigned separately, because the e-mail
    /// uniqueness query filters on it.
    /// </summary>
    public Guid PublisherId { get; set; }
}

public class CreateUserRequestValidator : AbstractValidator<CreateUserRequest>
{
    public CreateUserRequestValidator(
        PublisherBackendDbContext dbContext,
        IPublisherIdAccessor publisherIdAccessor
    )
    {
        RuleFor(o => o.Name).NotNull().NotEmpty().WithMessage("missing");

        RuleFor(o => o.Email)
            .Matches(@"^[\w-\.]+@([\w-]+\.)+[\w-]{2,10}$")
            .WithMessage("invalid")
            .MustAsync(
                async (request, x, ct) =>
                {
                    // Compares both sides upper-cased, so the e-mail check ignores case. It is
                    // scoped to request.PublisherId, while the role check uses
                    // publisherIdAccessor.GetCurrent().
                    return !await dbContext
                        .Users.Where(u => u.PublisherId == request.PublisherId)
                        .AnyAsync(u => u.Email.ToUpper() == x.ToUpper(), ct);
                }
            )
            .WithMessage("duplicate");

        RuleFor(o => o.Password).NotNull().WithMessage("missing").MinimumLength(8).WithMessage("tooShort");

        // Roles are only looked up when Roles.NotEmpty() returns true. Otherwise Roles gets no
        // rule at all.
        When(
            o => o.Roles.NotEmpty(),
            () =>
            {
                RuleFor(o => o.Roles)
                    .MustAsync(
                        async (roles, ct) =>
                            await dbContext
                                .Roles.Where(x => x.PublisherId == publisherIdAccessor.GetCurrent())
                                .EnsureRolesExists(roles, ct)
                    )
                    .WithMessage("invalid");
            }
        );
    }
}
