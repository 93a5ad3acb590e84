namespace Scorch.Output;

/// <summary>
/// A file-set output sink. Emit passes queue complete files keyed by their
/// output-root relative path. Queued files are written only when the generation run
/// commits successfully; regardless, nothing is ever written to the source tree.
/// </summary>
public interface IOutputWriter
{
    /// <summary>
    /// Paths are relative to the output root, not the source tree.
    /// </summary>
    /// <param name="relativePath">Forward-slash path relative to the output root.</param>
    void Add(string relativePath, string content);
}
