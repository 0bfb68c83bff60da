/*
 * Tests of IUsersManager's reads and writes: the users page and suggestions with their filters,
 * lookups scoped by publisher, create, update, delete and role changes with the token cache.
 */
using Core.Contracts.Http;
using Core.Exceptions;
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using PublisherBackend.Storage;
using PublisherBackend.UserManagement.User.Requests;

namespace PublisherBackend.UserManagement.Tests;

public class UsersManagerTests : DatabaseTest
{
    [Fact]
    public async Task UsersPageFiltersSortsPagesAndCarriesRoles()
    {
        // Joanne Smith has A, Annabel B, Bob C and Hannah both A and B.
        var roles = await CreateRoles(null, "A", "B", "C");
        await CreateUser("Joanne Smith", roles[0]);
        await CreateUser("Annabel", roles[1]);
        await CreateUser("Bob", roles[2]);
        var hannah = await CreateUser("Hannah", roles[0], roles[1]);

        // "ANN" occurs in Annabel, hANNah and JoANNe, so the name filter matches anywhere in the
        // name and ignores case; the result is sorted because only membership is checked.
        var byName = await Users.Get(new GetUsersPageRequest { Name = "ANN" }, PublisherId, default);
        Assert.Equal(["Annabel", "Hannah", "Joanne Smith"], byName.Items.Select(u => u.Name).Order());

        // Every address is built by Email; joanne.smith-… and hannah-… contain "an" further in,
        // but only annabel-… begins with it, so the e-mail filter is expected to match at the
        // start only.
        var byEmail = await Users.Get(new GetUsersPageRequest { Email = "AN" }, PublisherId, default);
        Assert.Equal("Annabel", Assert.Single(byEmail.Items).Name);

        // Users in A or B are Joanne Smith, Annabel and Hannah, and Bob is left out; sorted by
        // name, descending, that is Joanne Smith, Hannah, Annabel, and page 1 of size 1 is the
        // second entry.
        var page = await Users.Get(new GetUsersPageRequest
        {
            Roles = [roles[0], roles[1]],
            SortBy = GetUsersSortOptions.Name,
            SortDirection = SortOptionsDirection.Desc,
            PageCount = 1,
            Page = 1
        }, PublisherId, default);
        // Hannah matches both roles but is counted once.
        Assert.Equal(3, page.TotalCount);
        var user = Assert.Single(page.Items);
        Assert.Equal(hannah.Id, user.Id);
        // The user's roles are all of them, not only the ones that matched the filter.
        Assert.Equal([roles[0], roles[1]], user.Roles.Order());
    }

    [Fact]
    public async Task UserByIdIsFoundOnlyUnderItsPublisher()
    {
        var created = await CreateUser("Ann");

        Assert.Equal(Email("Ann"), (await Users.Get(created.Id, PublisherId)).Email);
        // The same id under an unknown publisher is reported as not found.
        await Assert.ThrowsAsync<NotFoundException>(() => Users.Get(created.Id, Guid.NewGuid()));
    }

    [Fact]
    public async Task UserByNameIgnoresCaseAndUnknownNameIsNotFound()
    {
        var created = await CreateUser("Ann");

        // The string overload takes the user name, which is the e-mail, and finds it in upper case
        // too.
        Assert.Equal(created.Id, (await Users.Get(Email("Ann").ToUpperInvariant(), PublisherId)).Id);
        await Assert.ThrowsAsync<NotFoundException>(() => Users.Get($"nobody-{Suffix}", PublisherId));
    }

    [Fact]
    public async Task SuggestionsGiveIdAndNameUnderTheFilters()
    {
        var roles = await CreateRoles(null, "A", "B");
        await CreateUser("Annabel", roles[0]);
        var hannah = await CreateUser("Hannah", roles[1]);
        await CreateUser("Bob", roles[1]);

        // Annabel matches the name but not role B, and Bob has B but not the name, so only Hannah
        // passes both filters.
        var page = await Users.GetSuggest(new GetUsersPageRequest { Name = "ann", Roles = [roles[1]] }, PublisherId);

        var suggestion = Assert.Single(page.Items);
        Assert.Equal((hannah.Id, "Hannah"), (suggestion.Id, suggestion.Name));
    }

    [Fact]
    public async Task CreateStoresUserWithRolesAndReportsInvalidRequests()
    {
        var roles = await CreateRoles(null, "A");

        var created = await CreateUser("Ann", roles[0]);
        Assert.Equal(("Ann", Email("Ann"), PublisherId), (created.Name, created.Email, created.PublisherId));
        Assert.Equal(roles, created.Roles);

        // A blank name gives "missing", the address "invalid", the 5-character password "tooShort"
        // and the unknown role "invalid"; the errors are sorted before comparing.
        var invalid = await Assert.ThrowsAsync<ValidationException>(() => Users.Create(
            new CreateUserRequest(" ", "not-an-email", "short", [$"unknown-{Suffix}"]) { PublisherId = PublisherId },
            PublisherId));
        Assert.Equal(
            [("Email", "invalid"), ("Name", "missing"), ("Password", "tooShort"), ("Roles", "invalid")],
            invalid.Errors.Select(e => (e.PropertyName, e.ErrorMessage)).Order());

        // The same address in upper case counts as taken, and the empty role list adds no error of
        // its own.
        var duplicate = await Assert.ThrowsAsync<ValidationException>(() => Users.Create(
            new CreateUserRequest("Ann", Email("Ann").ToUpperInvariant(), "Passw0rd!", []) { PublisherId = PublisherId },
            PublisherId));
        Assert.Equal("duplicate", Assert.Single(duplicate.Errors).ErrorMessage);
    }

    [Fact]
    public async Task CreateMapsIdentityErrors()
    {
        // Another publisher's user with the same e-mail passes the validator, which is scoped to
        // the publisher, and fails on Identity's unique user name.
        await CreateUser("Ann");
        var otherPublisher = Guid.NewGuid();
        var duplicate = await Assert.ThrowsAsync<ValidationException>(() => Users.Create(
            new CreateUserRequest("Ann", Email("Ann"), "Passw0rd!", []) { PublisherId = otherPublisher },
            otherPublisher));
        // This error comes from Identity, under a lower-case "email", unlike the validator's
        // "Email".
        Assert.Equal(("email", "duplicate"), duplicate.Errors.Select(e => (e.PropertyName, e.ErrorMessage)).Single());

        // "password" passes the validator but not Identity's default password rules, which ask for
        // a digit, an upper-case letter and a non-alphanumeric character.
        var weak = await Assert.ThrowsAsync<ValidationException>(() => Users.Create(
            new CreateUserRequest("Bob", Email("Bob"), "password", []) { PublisherId = PublisherId },
            PublisherId));
        // All of Identity's password complaints come back as one "@" error.
        Assert.Equal(("@", "invalid"), weak.Errors.Select(e => (e.PropertyName, e.ErrorMessage)).Single());
        // A failed create leaves no user behind.
        await Assert.ThrowsAsync<NotFoundException>(() => Users.Get(Email("Bob"), PublisherId));
    }

    [Fact]
    public async Task UpdateChangesOnlyGivenFieldsAndKeepsTokenCacheInStep()
    {
        var roles = await CreateRoles(null, "A", "B", "C");
        var user = await CreateUser("Ann", roles[0], roles[1]);
        var email = Email("Ann");

        // Arguments are name, e-mail, password and roles; a null one is left unchanged, so
        // renaming keeps both roles and the address.
        var renamed = await Users.Update(user.Id, new UpdateUserRequest("Annie", null!, null!, null!), PublisherId);
        Assert.Equal(("Annie", email), (renamed.Name, renamed.Email));
        Assert.Equal([roles[0], roles[1]], renamed.Roles.Order());

        // The cache entry was allowed under B, which the user keeps, so the entry is not removed.
        Cache.Set(email, new[] { roles[1] });
        var moved = await Users.Update(user.Id, new UpdateUserRequest(null!, null!, null!, [roles[1], roles[2]]), PublisherId);
        Assert.Equal([roles[1], roles[2]], moved.Roles.Order());
        Assert.True(Cache.TryGetValue(email, out _));

        // The entry still lists B, which is now gone, so it is removed.
        await Users.Update(user.Id, new UpdateUserRequest(null!, null!, null!, [roles[2]]), PublisherId);
        Assert.False(Cache.TryGetValue(email, out _));

        Cache.Set(email, new[] { roles[2] });
        // An empty list, unlike null, removes every role, and the entry listing C is dropped.
        var cleared = await Users.Update(user.Id, new UpdateUserRequest(null!, null!, null!, []), PublisherId);
        Assert.Empty(cleared.Roles);
        Assert.False(Cache.TryGetValue(email, out _));
        // Earlier updates with a null name did not overwrite it.
        Assert.Equal("Annie", (await Stored(user.Id)).Name);

        await Users.Update(user.Id, new UpdateUserRequest(null!, Email("Annie"), null!, null!), PublisherId);
        // Looking up the new address finds the same id, so the user name follows the e-mail.
        Assert.Equal(user.Id, (await Users.Get(Email("Annie"), PublisherId)).Id);
    }

    [Fact]
    public async Task DeleteRemovesUserAndTokenCacheEntry()
    {
        var user = await CreateUser("Ann");
        // The cache entry holds no roles, yet deleting the user removes it too.
        Cache.Set(Email("Ann"), Array.Empty<string>());

        await Users.Delete(user.Id, PublisherId);

        await Assert.ThrowsAsync<NotFoundException>(() => Users.Get(user.Id, PublisherId));
        Assert.False(Cache.TryGetValue(Email("Ann"), out _));
    }

    [Fact]
    public async Task AddRolesAcceptsOnlyThePublishersRoles()
    {
        var roles = await CreateRoles(null, "A", "B");
        var foreignRole = (await CreateRoles(Guid.NewGuid(), "Foreign"))[0];
        var user = await CreateUser("Ann", roles[0]);

        var updated = await Users.AddRolesToUser(user.Id, [roles[1]], PublisherId);
        // The new role is added to the one the user already had.
        Assert.Equal(roles, updated.Roles.Order());

        // An unknown name and another publisher's role are rejected alike, with one "@" error.
        foreach (var name in new[] { $"unknown-{Suffix}", foreignRole })
        {
            var failure = await Assert.ThrowsAsync<ValidationException>(() => Users.AddRolesToUser(user.Id, [name], PublisherId));
            Assert.Equal(("@", "invalid"), failure.Errors.Select(e => (e.PropertyName, e.ErrorMessage)).Single());
        }
        // Counted in the database: failed additions leave only the two rows.
        Assert.Equal(2, await Get<PublisherBackendDbContext>().UserRoles.CountAsync(r => r.UserId == user.Id));
    }

    [Fact]
    public async Task RemoveRolesDropsThemAndTheTokenCacheEntryAllowedUnderThem()
    {
        var roles = await CreateRoles(null, "A", "B");
        var user = await CreateUser("Ann", roles);
        // The entry was allowed under A, which is removed next, so it is dropped.
        Cache.Set(Email("Ann"), new[] { roles[0] });

        var updated = await Users.RemoveRolesFromUser(user.Id, [roles[0]], PublisherId);

        Assert.Equal([roles[1]], updated.Roles);
        Assert.False(Cache.TryGetValue(Email("Ann"), out _));
    }
}
