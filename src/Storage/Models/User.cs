/*
 * A publisher's staff user: an Identity user keyed by Guid, with a display name, the owning
 * publisher, timestamps and the Base32 two-factor secret once one is set up.
 */
using Microsoft.AspNetCore.Identity;

namespace PublisherBackend.Storage.Models;

public class User : IdentityUser<Guid>
{
    public string Name { get; set; } = null!;

    public Guid PublisherId { get; set; }

    public DateTime CreatedAt { get; set; }

    public DateTime UpdatedAt { get; set; }

    public string? SecretCodeFor2FA { get; set; }
}
