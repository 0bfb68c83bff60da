/*
 * Stand-in for the config hub client's accessor of the current request's publisher id: the host
 * sets Current, and GetCurrent returns it.
 */
namespace PublisherBackend.ConfigHub.Client.PublisherId;

public interface IPublisherIdAccessor
{
    Guid GetCurrent();
}

public class PublisherIdAccessor : IPublisherIdAccessor
{
    public Guid Current { get; set; }

    public Guid GetCurrent() => Current;
}
