namespace Scorch.SourceTrees;

/// <summary>
/// A located PyTorch source tree and the places in it the parse passes read. Every place a pass
/// reads is checked once here, so a wrong --source ends as one readable error instead of a crash
/// in whichever pass touches it first.
/// </summary>
public sealed class SourceTree
{
    private const string NativeFunctions = "aten/src/ATen/native/native_functions.yaml";
    private const string NnOptions = "torch/csrc/api/include/torch/nn/options";
    private const string NnModules = "torch/csrc/api/include/torch/nn/modules";
    private const string Optim = "torch/csrc/api/include/torch/optim";
    private const string C10Core = "c10/core";

    private SourceTree(string root) => Root = root;

    /// <summary>The tree's root as an absolute path.</summary>
    public string Root { get; }

    /// <summary>ATen's operator schema list.</summary>
    public string NativeFunctionsYaml => Path.Combine(Root, NativeFunctions);

    /// <summary>The directory of the C++ API's nn options headers.</summary>
    public string NnOptionsDirectory => Path.Combine(Root, NnOptions);

    /// <summary>The directory of the C++ API's nn module headers.</summary>
    public string NnModulesDirectory => Path.Combine(Root, NnModules);

    /// <summary>The directory of the C++ API's optimizer headers.</summary>
    public string OptimDirectory => Path.Combine(Root, Optim);

    /// <summary>The directory of c10's core headers, where the dtype, layout and similar enums live.</summary>
    public string C10CoreDirectory => Path.Combine(Root, C10Core);

    /// <summary>
    /// Checks that <paramref name="path"/> is a PyTorch source tree.
    /// </summary>
    /// <exception cref="GeneratorException">The path does not exist or lacks a place a pass reads.</exception>
    public static SourceTree Locate(string path)
    {
        var root = Path.GetFullPath(path);
        if (!Directory.Exists(root))
            throw new GeneratorException($"source tree '{root}' does not exist.");

        var tree = new SourceTree(root);
        if (!File.Exists(tree.NativeFunctionsYaml))
            throw new GeneratorException($"'{root}' is not a PyTorch source tree: {NativeFunctions} is missing.");
        foreach (var directory in new[] { NnOptions, NnModules, Optim, C10Core })
        {
            if (!Directory.Exists(Path.Combine(root, directory)))
                throw new GeneratorException($"'{root}' is not a PyTorch source tree: {directory} is missing.");
        }

        return tree;
    }

    /// <summary>
    /// The forward-slash path of <paramref name="path"/> from the tree's root, the form models
    /// record as their SourceHeader so generated output does not depend on where the tree lies.
    /// </summary>
    public string RepositoryRelative(string path) =>
        Path.GetRelativePath(Root, Path.GetFullPath(path)).Replace('\\', '/');
}
