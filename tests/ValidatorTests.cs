/*
 * Tests of the sign-in and update request validators as the library registers them.
 */
using FluentValidation;
using PublisherBackend.UserManagement.User.Requests;

namespace PublisherBackend.UserManagement.Tests;

public class ValidatorTests : DatabaseTest
{
    [Fact]
    public async Task SignInRejectsBlankUserNameAndPassword()
    {
        // Positional arguments are user name and password; the single space counts as blank.
        var result = await Get<IValidator<SignInRequest>>().ValidateAsync(new SignInRequest(" ", ""));

        // The messages are sorted, and "Password…" comes before "UserName…"; the two texts differ
        // in their final full stop.
        Assert.Equal(
            ["Password can not be null or empty", "UserName can not be null or empty."],
            result.Errors.Select(e => e.ErrorMessage).Order());
    }

    [Fact]
    public async Task UpdateLetsNullFieldsPassAndChecksGivenOnes()
    {
        var validator = Get<IValidator<UpdateUserRequest>>();

        // Every field is null, and each rule applies only to a given field, so the request is
        // valid.
        Assert.True((await validator.ValidateAsync(new UpdateUserRequest(null!, null!, null!, null!))).IsValid);

        // A blank name gives "tooShort" here, where create gives "missing", and null roles are not
        // checked.
        var result = await validator.ValidateAsync(new UpdateUserRequest(" ", "not-an-email", "short", null!));
        Assert.Equal(
            [("Email", "invalid"), ("Name", "tooShort"), ("Password", "tooShort")],
            result.Errors.Select(e => (e.PropertyName, e.ErrorMessage)).Order());
    }
}
