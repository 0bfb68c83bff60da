/*
 * Stand-in for the maker's shared library Core (Core.Contracts): the page of results and the
 * id-and-name pairs that the library returns.
 */
namespace Core.Contracts;

public interface IPageableReadOnlyCollection<out T>
{
    int TotalCount { get; }

    IReadOnlyCollection<T> Items { get; }
}

public class PageableReadOnlyCollection<T> : IPageableReadOnlyCollection<T>
{
    public PageableReadOnlyCollection(int totalCount, IEnumerable<T> items)
    {
        TotalCount = totalCount;
        Items = items.ToArray();
    }

    public int TotalCount { get; }

    public IReadOnlyCollection<T> Items { get; }
}

public class IdName<T>
{
    public T Id { get; set; } = default!;

    public string Name { get; set; } = string.Empty;
}

public class IdName : IdName<Guid>
{
}
