/*
 * Registers the library's classes: the PostgreSQL context, Identity's managers over its stores,
 * the request validators, the MediatR handlers and the users and roles managers. The host adds
 * ICachedTokenUserManager and IPublisherIdAccessor.
 */
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using PublisherBackend.Storage;
using PublisherBackend.UserManagement.Identity;
using PublisherBackend.UserManagement.Role;
using PublisherBackend.UserManagement.User;
using PublisherBackend.UserManagement.User.Requests;

namespace PublisherBackend.UserManagement.Extensions;

/// <summary>
/// Extension methods that wire the library into a host's service collection.
/// </summary>
public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddUserManagement(this IServiceCollection services, string connectionString)
    {
        // AddDbContext registers the context as scoped, so every manager in one scope works on the
        // same context.
        services.AddDbContext<PublisherBackendDbContext>(o => o.UseNpgsql(connectionString));
        // AddUserManager and AddRoleManager register the two subclasses so that they can be
        // resolved by their own types, as the example and tests do, and also stand in for
        // Identity's base managers.
        services.AddIdentityCore<Storage.Models.User>()
            .AddRoles<Storage.Models.Role>()
            .AddEntityFrameworkStores<PublisherBackendDbContext>()
            .AddUserManager<GalnoToUserManager>()
            .AddRoleManager<GalnoToRoleManager>();
        services.AddScoped<IValidator<CreateUserRequest>, CreateUserRequestValidator>();
        services.AddScoped<IValidator<UpdateUserRequest>, UpdateUserRequestValidator>();
        services.AddScoped<IValidator<SignInRequest>, SignInRequestValidator>();
        // MediatR scans only this assembly, so request handlers such as the one for the
        // DeleteSecretCode command are found here.
        services.AddMediatR(typeof(ServiceCollectionExtensions).Assembly);
        services.AddScoped<IUsersManager, UsersManager>();
        services.AddScoped<IRolesManager, RolesManager>();
        return services;
    }
}
