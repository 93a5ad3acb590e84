/*
 * Tests how the generate command chooses passes and names its output. Emitting one pass also runs
 * the passes it depends on, and writes nothing for passes it does not need. A namespace option
 * names the project file, the targets file and the C# namespace. An unknown name given to --pass
 * or --emit ends with exit code 1 and an error message on stderr.
 */
using Xunit;

namespace Scorch.Tests;

public class PassSelectionTests
{
    [Fact]
    public void EmitRunsTheNamedPassWithItsDependenciesOnly()
    {
        var output = Cli.Generate("--emit", "optimizer-bindings");

        Assert.Contains("public sealed class SGD : IDisposable", Cli.Read(output, "Optimizers.cs"));
        // operator-bindings is a dependency: it declares the NativeMethods partial's library.
        Assert.True(File.Exists(Path.Combine(output, "Operators.cs")));
        // Native shims from other passes are not written when only optimizer bindings are emitted.
        Assert.False(File.Exists(Path.Combine(output, "Native/libscorch_optim.cpp")));
        Assert.False(File.Exists(Path.Combine(output, "Native/libscorch.cpp")));
    }

    [Fact]
    public void NamespaceNamesTheProjectAndTheBindings()
    {
        var output = Cli.Generate("--namespace", "Acme.Torch", "--pass", "operator-bindings");

        Assert.StartsWith("<Project Sdk=\"Microsoft.NET.Sdk\">", Cli.Read(output, "Acme.Torch.csproj"));
        Assert.True(File.Exists(Path.Combine(output, "build/Acme.Torch.targets")));
        Assert.Contains("namespace Acme.Torch;", Cli.Read(output, "Operators.cs"));
    }

    [Theory]
    [InlineData("error: unknown pass 'nope'.", "--pass", "nope")]
    [InlineData("error: unknown emit pass 'operators'.", "--emit", "operators")]
    public void UnknownPassNamesFail(string message, string option, string value)
    {
        // Only the exit code and stderr are checked; the test asserts nothing about the output
        // directory.
        var (code, _, error) = Cli.Run("generate", "--source", Cli.Stubs, "--output", "unused", option, value);
        Assert.Equal(1, code);
        Assert.StartsWith(message, error);
    }
}
