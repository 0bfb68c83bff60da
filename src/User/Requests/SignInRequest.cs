/*
 * Defines sign-in credentials and a validator that rejects a request whose user name or password
 * is null, empty or whitespace.
 */
using FluentValidation;

namespace PublisherBackend.UserManagement.User.Requests;

public record SignInRequest(string UserName, string Password);

public class SignInRequestValidator : AbstractValidator<SignInRequest>
{
    public SignInRequestValidator()
    {
        RuleFor(x => x.UserName).NotEmpty().WithMessage("UserName can not be null or empty.");
        RuleFor(x => x.Password).NotEmpty().WithMessage("Password can not be null or empty");
    }
}
