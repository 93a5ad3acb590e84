using System.Diagnostics;
using System.Reflection;
using Xunit;

namespace Scorch.Tests;

public class EmittedProjectTests
{
    /// <summary>The emitted project builds as a user builds it; without LibTorch its native target is skipped.</summary>
    [Fact]
    public void TheEmittedProjectBuilds()
    {
        var output = Cli.Generate();

        var build = Process.Start(new ProcessStartInfo("dotnet", ["build", output, "-nologo", "-p:LibTorchRoot=/nonexistent"])
        {
            RedirectStandardOutput = true,
            UseShellExecute = false,
        })!;
        var log = build.StandardOutput.ReadToEnd();
        build.WaitForExit();
        Assert.True(build.ExitCode == 0, log);

        var assembly = Assembly.LoadFile(Path.Combine(output, "bin/Debug/net10.0/Scorch.dll"));
        Assert.NotNull(assembly.GetType("Scorch.Operators"));
        Assert.NotNull(assembly.GetType("Scorch.SGD"));
        Assert.Equal(typeof(sbyte), assembly.GetType("Scorch.ScalarType")!.GetEnumUnderlyingType());
    }

    [Fact]
    public void EnumsKeepTheirValuesAndTheXMacroMembers()
    {
        var enums = Cli.Read(Cli.Generate("--emit", "operator-bindings"), "Enums.cs");

        // ScalarType's members before Undefined come from the X-macro's entries, in order.
        Assert.Contains("public enum ScalarType : sbyte\n{\n    Byte = 0,\n    Char = 1,", enums);
        Assert.Contains("    Double = 7,\n    Undefined = 8,\n    NumOptions = 9,\n}", enums);
        // An explicit value is kept; a uint8_t enum is a byte enum.
        Assert.Contains("public enum QScheme : byte\n{\n    PER_TENSOR_AFFINE = 0,\n    PER_CHANNEL_AFFINE = 1,\n    COMPILE_TIME_NUM_QSCHEMES = 5,\n}", enums);
    }
}
