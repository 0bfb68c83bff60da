/*
 * Tests of IRolesManager: the publisher's roles page with its name filter, order and paging, role
 * suggestions, and lookup by name.
 */
using Core.Exceptions;
using PublisherBackend.UserManagement.Role;
using PublisherBackend.UserManagement.Role.Requests;

namespace PublisherBackend.UserManagement.Tests;

public class RolesManagerTests : DatabaseTest
{
    /// <summary>
    /// Resolved from the test's scope, so one test always gets the same scoped instance.
    /// </summary>
    private IRolesManager Roles => Get<IRolesManager>();

    [Fact]
    public async Task RolesPageHoldsOnlyThePublishersRolesNewestFirst()
    {
        // The three roles are created in order, so Auditor has the latest CreatedAt and Viewer the
        // earliest.
        var roles = await CreateRoles(null, "Viewer", "Editor", "Auditor");
        // A role under another publisher must not show up in this publisher's results.
        await CreateRoles(Guid.NewGuid(), "Foreign");

        // With two per page, page 0 holds the two newest, Auditor then Editor, while TotalCount
        // still counts all three of this publisher's roles and leaves out the foreign one.
        var page = await Roles.GetAsync(new GetRolesPageRequest { PageCount = 2, Page = 0 }, PublisherId);
        Assert.Equal(3, page.TotalCount);
        Assert.Equal([roles[2], roles[1]], page.Items.Select(r => r.Name));

        // The filter is given in upper case, so a match on "Editor-…" shows that it ignores case.
        var filtered = await Roles.GetAsync(new GetRolesPageRequest { Name = "EDIT" }, PublisherId);
        Assert.Equal(roles[1], Assert.Single(filtered.Items).Name);
    }

    [Fact]
    public async Task SuggestionsUseTheNameAsIdAndLabel()
    {
        var roles = await CreateRoles(null, "Viewer", "Editor");

        var page = await Roles.GetSuggestAsync(new GetRolesPageRequest { Name = "view" }, PublisherId);

        var suggestion = Assert.Single(page.Items);
        // Both the id and the label of a suggestion are the role name.
        Assert.Equal((roles[0], roles[0]), (suggestion.Id, suggestion.Name));
    }

    [Fact]
    public async Task RoleByNameIsFoundOnlyUnderItsPublisher()
    {
        var roles = await CreateRoles(null, "Viewer");
        var foreignRole = (await CreateRoles(Guid.NewGuid(), "Foreign"))[0];

        var role = await Roles.GetAsync(roles[0], PublisherId);

        Assert.Equal((roles[0], PublisherId), (role.Name, role.PublisherId));
        // The foreign role exists, but looked up under this publisher it is reported as not found.
        await Assert.ThrowsAsync<NotFoundException>(() => Roles.GetAsync(foreignRole, PublisherId));
    }
}
