/*
 * Base of the tests: one service provider from the library's own registration method, with the
 * two stand-ins from stubs/, over the PostgreSQL database named by USER_MANAGEMENT_CONNECTION.
 * Each test gets a scope of its own, a new publisher id and names unique to it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using PublisherBackend.ConfigHub.Client.PublisherId;
using PublisherBackend.Storage;
using PublisherBackend.TokenManagement;
using PublisherBackend.UserManagement.Extensions;
using PublisherBackend.UserManagement.Identity;
using PublisherBackend.UserManagement.User;
using PublisherBackend.UserManagement.User.Models;
using PublisherBackend.UserManagement.User.Requests;

namespace PublisherBackend.UserManagement.Tests;

public abstract class DatabaseTest : IDisposable
{
    private static readonly ServiceProvider Provider = CreateProvider();

    private readonly IServiceScope _scope = Provider.CreateScope();

    protected DatabaseTest()
    {
        ((PublisherIdAccessor)Get<IPublisherIdAccessor>()).Current = PublisherId;
    }

    protected Guid PublisherId { get; } = Guid.NewGuid();

    protected string Suffix { get; } = Guid.NewGuid().ToString("N");

    protected IUsersManager Users => Get<IUsersManager>();

    protected IMemoryCache Cache => Get<IMemoryCache>();

    protected T Get<T>() where T : notnull => _scope.ServiceProvider.GetRequiredService<T>();

    /// <summary>
    /// Creates roles named "{name}-{Suffix}" under the given publisher, or this test's, one after
    /// the other, and returns their names.
    /// </summary>
    protected async Task<string[]> CreateRoles(Guid? publisherId, params string[] names)
    {
        var roleManager = Get<GalnoToRoleManager>();
        foreach (var name in names)
        {
            await roleManager.CreateAsync(new Storage.Models.Role
            {
                Name = $"{name}-{Suffix}", PublisherId = publisherId ?? PublisherId, CreatedAt = DateTime.UtcNow
            });
        }

        return names.Select(name => $"{name}-{Suffix}").ToArray();
    }

    protected Task<UserInfo> CreateUser(string name, params string[] roles) =>
        Users.Create(
            new CreateUserRequest(name, Email(name), "Passw0rd!", roles) { PublisherId = PublisherId },
            PublisherId);

    protected string Email(string name) => $"{name.Replace(' ', '.').ToLowerInvariant()}-{Suffix}@example.com";

    /// <summary>
    /// The user as stored, read past the scope's change tracker.
    /// </summary>
    protected Task<Storage.Models.User> Stored(Guid userId) =>
        Get<PublisherBackendDbContext>().Users.AsNoTracking().SingleAsync(u => u.Id == userId);

    public void Dispose()
    {
        _scope.Dispose();
    }

    private static ServiceProvider CreateProvider()
    {
        var connectionString = Environment.GetEnvironmentVariable("USER_MANAGEMENT_CONNECTION")
            ?? "Host=localhost;Database=user_management;Username=postgres;Password=postgres";
        var provider = new ServiceCollection()
            .AddUserManagement(connectionString)
            .AddMemoryCache()
            .AddSingleton<ICachedTokenUserManager, CachedTokenUserManager>()
            .AddScoped<IPublisherIdAccessor, PublisherIdAccessor>()
            .BuildServiceProvider();
        using var scope = provider.CreateScope();
        scope.ServiceProvider.GetRequiredService<PublisherBackendDbContext>().Database.EnsureCreated();
        return provider;
    }
}
