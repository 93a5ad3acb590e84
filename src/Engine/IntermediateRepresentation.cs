using Scorch.Model;

namespace Scorch.Engine;

/// <summary>
/// The in-memory intermediate representation produced by the model passes.
/// Domain data lives in strongly-typed sections on <see cref="Document"/>; passes
/// can also stash their own helper structures via <see cref="Section{T}"/>.
/// </summary>
public sealed class IntermediateRepresentation
{
    /// <summary>
    /// Keyed by the section's CLR type, so two passes that ask for the same type share one
    /// instance.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<System.Type, object> _sections = new();

    /// <summary>The binding model document parsed from the PyTorch source.</summary>
    public IrDocument Document { get; } = new();

    /// <summary>Gets (creating on first access) a typed pass-private section.</summary>
    public T Section<T>() where T : new()
    {
        // The cast cannot fail because each entry is stored under the type of the value it holds.
        if (_sections.TryGetValue(typeof(T), out var existing))
            return (T)existing;

        // Created lazily on first request, so a section exists only once some pass asks for it.
        var created = new T();
        _sections[typeof(T)] = created;
        return created;
    }
}
