/*
 * The library's one short example, doing a host's part: registers the library with the two
 * stand-ins, creates the schema, adds two roles of a new publisher, creates a user with one of them
 * and prints that user, the publisher's users page and its roles page.
 */
using Microsoft.Extensions.DependencyInjection;
using PublisherBackend.ConfigHub.Client.PublisherId;
using PublisherBackend.Storage;
using PublisherBackend.Storage.Models;
using PublisherBackend.TokenManagement;
using PublisherBackend.UserManagement.Extensions;
using PublisherBackend.UserManagement.Identity;
using PublisherBackend.UserManagement.Role;
using PublisherBackend.UserManagement.Role.Requests;
using PublisherBackend.UserManagement.User;
using PublisherBackend.UserManagement.User.Models;
using PublisherBackend.UserManagement.User.Requests;

// Falls back to a local PostgreSQL database when the variable is unset, so the example runs with
// no setup beyond a reachable server.
var connectionString = Environment.GetEnvironmentVariable("USER_MANAGEMENT_CONNECTION")
    ?? "Host=localhost;Database=user_management;Username=postgres;Password=postgres";
var publisherId = Guid.NewGuid();
// The "N" format gives 32 hex digits with no hyphens, and the first 8 become a suffix that makes
// this run's role names and e-mail address unique, so runs against the same database do not
// collide.
var suffix = publisherId.ToString("N")[..8];

// The library's registration is completed with the two host parts: the token cache manager, which
// needs the IMemoryCache added just before it, and a publisher id accessor fixed to this run's
// publisher for the provider's whole life.
await using var provider = new ServiceCollection()
    .AddUserManagement(connectionString)
    .AddMemoryCache()
    .AddSingleton<ICachedTokenUserManager, CachedTokenUserManager>()
    .AddSingleton<IPublisherIdAccessor>(new PublisherIdAccessor { Current = publisherId })
    .BuildServiceProvider();
// The context and managers are registered scoped, so they are resolved from one scope and share
// one context.
using var scope = provider.CreateScope();
var services = scope.ServiceProvider;
// EnsureCreatedAsync builds the schema from the context's model only when the database does not
// exist; an existing database is left as it is, not migrated.
await services.GetRequiredService<PublisherBackendDbContext>().Database.EnsureCreatedAsync();

var roleManager = services.GetRequiredService<GalnoToRoleManager>();
// Both roles are created under the new publisher, one after the other; the user below gets only
// the Editor role.
foreach (var roleName in new[] { $"Viewer-{suffix}", $"Editor-{suffix}" })
{
    await roleManager.CreateAsync(new Role { Name = roleName, PublisherId = publisherId, CreatedAt = DateTime.UtcNow });
}

var usersManager = services.GetRequiredService<IUsersManager>();
// Positional arguments are name, e-mail, password and role names; roles are referred to by name,
// not id.
var request = new CreateUserRequest("Ann", $"ann-{suffix}@example.com", "Passw0rd!", [$"Editor-{suffix}"])
{
    PublisherId = publisherId
};
Console.WriteLine($"Created user: {Describe(await usersManager.Create(request, publisherId))}");

// An empty request applies no filters; the publisher comes from the argument, not from the
// accessor.
var users = await usersManager.Get(new GetUsersPageRequest(), publisherId, default);
Console.WriteLine($"Users page ({users.TotalCount} in all):");
foreach (var user in users.Items)
{
    Console.WriteLine($"  {Describe(user)}");
}

// The request carries page 0, no PageCount and a DefaultPageCount of 10.
var roles = await services.GetRequiredService<IRolesManager>().GetAsync(new GetRolesPageRequest(), publisherId);
Console.WriteLine($"Roles page ({roles.TotalCount} in all, newest first):");
foreach (var role in roles.Items)
{
    // The "O" format writes the timestamp in round-trip ISO 8601 form.
    Console.WriteLine($"  {role.Name}, created {role.CreatedAt:O}");
}

// Roles are joined with ", ", so a user without roles prints an empty list after "roles:".
static string Describe(UserInfo user) => $"{user.Name} <{user.Email}>, roles: {string.Join(", ", user.Roles)}";
