using Xunit;

namespace Scorch.Tests;

public class CommandLineTests
{
    [Fact]
    public void GenerateWritesTheBindingsAndTheProject()
    {
        var output = Directory.CreateTempSubdirectory("scorch-").FullName;
        var (code, stdout, _) = Cli.Run("generate", "--source", Cli.Stubs, "--output", output);

        Assert.Equal(0, code);
        Assert.Equal($"scorch: wrote output to '{output}'.", stdout.Trim());
        foreach (var file in new[]
        {
            "Native/libscorch.cpp", "Native/libscorch_nn.cpp", "Native/libscorch_optim.cpp", "Native/CMakeLists.txt",
            "NativeMethods.cs", "NativeMethods.Optimizers.cs", "Operators.cs", "Optimizers.cs",
            "Runtime/ScorchRuntime.cs", "Scorch.csproj", "build/Scorch.targets",
        })
        {
            Assert.True(File.Exists(Path.Combine(output, file)), file);
        }

        Assert.Contains("add_library(scorch SHARED", Cli.Read(output, "Native/CMakeLists.txt"));
    }

    [Fact]
    public void NoArgumentsPrintsTheUsageAndFails()
    {
        var (code, _, error) = Cli.Run();
        Assert.Equal(1, code);
        Assert.Contains("usage: scorch <command>", error);
    }

    [Fact]
    public void HelpPrintsTheUsageAndSucceeds()
    {
        var (code, stdout, _) = Cli.Run("--help");
        Assert.Equal(0, code);
        Assert.Contains("usage: scorch <command>", stdout);
    }

    [Theory]
    [InlineData("error: unknown command 'make'.", "make")]
    [InlineData("error: unknown option --color.", "generate", "--color", "red")]
    [InlineData("error: option --output specified more than once.", "generate", "--output", "a", "--output=b")]
    [InlineData("error: missing required option --source.", "generate", "--output", "a")]
    [InlineData("error: unexpected argument 'stray'.", "generate", "stray")]
    [InlineData("error: option --source requires a value.", "generate", "--source")]
    public void BadCommandLinesFailWithAnError(string message, params string[] args)
    {
        var (code, _, error) = Cli.Run(args);
        Assert.Equal(1, code);
        Assert.StartsWith(message, error);
    }

    [Fact]
    public void ASourceThatIsNoPyTorchTreeFailsNamingIt()
    {
        var missing = Path.Combine(Path.GetTempPath(), "scorch-no-such-tree");
        var (code, _, error) = Cli.Run("generate", "--source", missing, "--output", "unused");
        Assert.Equal(1, code);
        Assert.StartsWith($"error: source tree '{missing}' does not exist.", error);

        var empty = Directory.CreateTempSubdirectory("scorch-").FullName;
        (code, _, error) = Cli.Run("generate", "--source", empty, "--output", "unused");
        Assert.Equal(1, code);
        Assert.StartsWith($"error: '{empty}' is not a PyTorch source tree: aten/src/ATen/native/native_functions.yaml is missing.", error);
    }
}
