using System.Collections;

namespace Scorch.Model;

/// <summary>
/// One of the document's collections. Enumeration keeps insertion order, because the emitted
/// files follow document order; lookup by name serves the emitters that join one collection to
/// another.
/// </summary>
public sealed class IrCollection<T> : IEnumerable<T> where T : INamed
{
    private readonly List<T> _items = [];
    private readonly Dictionary<string, T> _byName = new(StringComparer.Ordinal);

    /// <summary>
    /// Appends <paramref name="item"/>. A name seen before is still listed, but lookup keeps
    /// answering with the first element of that name.
    /// </summary>
    public void Add(T item)
    {
        _items.Add(item);
        _byName.TryAdd(item.Name, item);
    }

    /// <summary>The first element added under <paramref name="name"/>.</summary>
    public bool TryGet(string name, [System.Diagnostics.CodeAnalysis.MaybeNullWhen(false)] out T item) =>
        _byName.TryGetValue(name, out item);

    public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
