namespace Scorch.Model;

/// <summary>A model element addressable by its structured name.</summary>
public interface INamed
{
    /// <summary>
    /// Implementations expose the name the model addresses them by.
    /// </summary>
    string Name { get; }
}
