/*
 * The Identity EF Core context over publisher users and roles keyed by Guid; its model is the
 * schema.
 */
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using PublisherBackend.Storage.Models;

namespace PublisherBackend.Storage;

public class PublisherBackendDbContext : IdentityDbContext<User, Role, Guid>
{
    public PublisherBackendDbContext(DbContextOptions<PublisherBackendDbContext> options)
        : base(options)
    {
    }
}
