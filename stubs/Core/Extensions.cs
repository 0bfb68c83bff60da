/*
 * Stand-in for the maker's shared library Core (Core.Extensions): argument checks and the
 * sequence helpers that the library calls.
 */
namespace Core.Extensions;

public static class Check
{
    public static void NotNull(object? value, string name)
    {
        if (value is null)
            throw new ArgumentNullException(name);
    }
}

public static class EnumerableExtensions
{
    /// <summary>
    /// True when the sequence is not null and holds at least one item.
    /// </summary>
    public static bool NotEmpty<T>(this IEnumerable<T>? source) => source != null && source.Any();

    /// <summary>
    /// Pairs the items of both sequences by key; a key found on one side only is paired with the
    /// default of the other side's type.
    /// </summary>
    public static IEnumerable<TResult> FullOuterJoin<TA, TB, TKey, TResult>(
        this IEnumerable<TA> a,
        IEnumerable<TB> b,
        Func<TA, TKey> selectKeyA,
        Func<TB, TKey> selectKeyB,
        Func<TA?, TB?, TKey, TResult> projection)
    {
        var lookupA = a.ToLookup(selectKeyA);
        var lookupB = b.ToLookup(selectKeyB);
        foreach (var key in lookupA.Select(g => g.Key).Union(lookupB.Select(g => g.Key)))
        {
            foreach (var itemA in lookupA[key].DefaultIfEmpty())
            foreach (var itemB in lookupB[key].DefaultIfEmpty())
                yield return projection(itemA, itemB, key);
        }
    }
}
