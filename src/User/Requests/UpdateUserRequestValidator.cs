/*
 * Validates a partial user update in which each field is checked only when it is supplied, so a
 * null Name, Email or Password passes without any rule running. Roles are checked against the
 * database and limited to the current publisher's roles.
 */
using FluentValidation;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using PublisherBackend.Storage;
using PublisherBackend.Storage.Models;
using PublisherBackend.UserManagement.Extensions;
using System.Text.RegularExpressions;
using Core.Extensions;
using PublisherBackend.ConfigHub.Client.PublisherId;

namespace PublisherBackend.UserManagement.User.Requests;

///	<exclude />
public class UpdateUserRequestValidator : AbstractValidator<UpdateUserRequest>
{
    public UpdateUserRequestValidator(
        PublisherBackendDbContext dbContext,
        IPublisherIdAccessor publisherIdAccessor)
    {
        // For strings, NotEmpty also rejects whitespace-only values, so a name of "" or "  " fails
        // with "tooShort".
        When(x => x.Name != null, () => RuleFor(x => x.Name)
            .NotEmpty()
            .WithMessage("tooShort"));
        
        // The null-forgiving operator relies on the When guard having already excluded a null
        // Email.
        When(x => x.Email != null, () => RuleFor(x => x.Email!)
            .Matches(new Regex("^[\\w-\\.]+@([\\w-]+\\.)+[\\w-]{2,4}$"))
            .WithMessage("invalid"));
        
        When(x => x.Password != null, () => RuleFor(x => x.Password)
            .MinimumLength(8)
            .WithMessage("tooShort"));

        // The publisher id is read on each validation run, so the role lookup always follows the
        // current request's publisher, and roles owned by other publishers never count as
        // existing.
        When(x => x.Roles.NotEmpty(), () => RuleFor(o => o.Roles)
            .MustAsync((roles, ct) => dbContext.Roles
                .Where(x => x.PublisherId == publisherIdAccessor.GetCurrent())
                .EnsureRolesExists(roles, ct))
            .WithMessage("invalid"));
    }
}
