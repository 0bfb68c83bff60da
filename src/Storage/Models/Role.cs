/*
 * A publisher's role: an Identity role keyed by Guid, with the owning publisher and its creation
 * time.
 */
using Microsoft.AspNetCore.Identity;

namespace PublisherBackend.Storage.Models;

public class Role : IdentityRole<Guid>
{
    public Guid PublisherId { get; set; }

    public DateTime CreatedAt { get; set; }
}
