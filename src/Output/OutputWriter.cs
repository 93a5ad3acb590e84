/*
 * Collects generated output files in memory and writes them under one directory, adding the
 * project file, the consumer targets file and the native CMake script. Add normalizes each path
 * and its content, and rejects a second add of the same path with different content. Flush then
 * writes every entry in ordinal path order. It writes a file only when its bytes differ from what
 * is already on disk.
 */
using System.Text;

namespace Scorch.Output;

public sealed class OutputWriter : IOutputWriter
{
    /// <summary>
    /// No byte-order mark, so the bytes compared and written hold only the normalized text.
    /// </summary>
    private static readonly UTF8Encoding Utf8NoBom = new(false);
    private readonly ProjectSettings _project;
    /// <summary>
    /// Keys are normalized forward-slash relative paths. Ordinal sorting gives Flush the same write
    /// order on every run.
    /// </summary>
    private readonly SortedDictionary<string, string> _files = new(StringComparer.Ordinal);

    public OutputWriter(ProjectSettings project)
    {
        _project = project;
    }

    /// <summary>
    /// Comparison happens after normalization, so "a\r\nb" and "a\nb" count as the same content and
    /// the second add is silently ignored.
    /// </summary>
    public void Add(string relativePath, string content)
    {
        var normalized = NormalizePath(relativePath);
        var normalizedContent = NormalizeContent(content);
        if (_files.TryGetValue(normalized, out var existing))
        {
            if (existing != normalizedContent)
            {
                throw new GeneratorException($"conflicting content for output file '{normalized}'.");
            }

            return;
        }

        _files[normalized] = normalizedContent;
    }

    public void Flush(string outputDirectory)
    {
        // A relative outputDirectory is resolved against the process's current directory.
        var root = Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(root);
        // These writes use the indexer, so they replace any entry added through Add under the same
        // path without a conflict check.
        _files[_project.RootNamespace + ".csproj"] = NormalizeContent(BuildProjectFile());
        _files["build/" + _project.RootNamespace + ".targets"] = NormalizeContent(BuildConsumerTargets());
        _files["Native/CMakeLists.txt"] = NormalizeContent(CMakeListsResource());

        foreach (var (relativePath, content) in _files)
        {
            var destination = Path.Combine(root, relativePath);
            var directory = Path.GetDirectoryName(destination);
            // Guards against a null or empty directory from GetDirectoryName before creating
            // directories.
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            var bytes = Utf8NoBom.GetBytes(content);
            // Leaving unchanged files untouched keeps their timestamps, so the Inputs/Outputs
            // check on BuildScorchNative does not rebuild the native library needlessly.
            if (!File.Exists(destination) || !File.ReadAllBytes(destination).AsSpan().SequenceEqual(bytes))
            {
                File.WriteAllBytes(destination, bytes);
            }
        }
    }

    /// <summary>
    /// The $$ raw string makes single braces literal and only {{...}} interpolate. MSBuild's $(...)
    /// properties therefore pass through for MSBuild to expand. Pack fails when libscorch.so is
    /// missing, while a plain build without LibTorch still succeeds.
    /// </summary>
    private string BuildProjectFile()
    {
        return $$"""
            <Project Sdk="Microsoft.NET.Sdk">

              <PropertyGroup>
                <TargetFramework>{{_project.TargetFramework}}</TargetFramework>
                <LangVersion>{{_project.LangVersion}}</LangVersion>
                <Nullable>enable</Nullable>
                <ImplicitUsings>enable</ImplicitUsings>
                <RootNamespace>{{_project.RootNamespace}}</RootNamespace>
                <AssemblyName>{{_project.RootNamespace}}</AssemblyName>

                <NativeDir>$(MSBuildProjectDirectory)/Native/</NativeDir>
                <NativeBuildDir>$(MSBuildProjectDirectory)/obj/scorch-native/</NativeBuildDir>

                <!-- The CPU LibTorch prebuilt; override with -p:LibTorchRoot=... or the LIBTORCH_ROOT env var. -->
                <LibTorchRoot Condition="'$(LibTorchRoot)' == ''">$(LIBTORCH_ROOT)</LibTorchRoot>
                <LibTorchRoot Condition="'$(LibTorchRoot)' == ''">/opt/libtorch</LibTorchRoot>
              </PropertyGroup>

              <!--
                Build the emitted shim into libscorch.so against the CPU LibTorch and drop it beside
                the assembly so the generated [DllImport("libscorch")] surface resolves at runtime.
                Skipped when LibTorch is absent, so the project still builds without it.
              -->
              <Target Name="BuildScorchNative" AfterTargets="Build"
                      Condition="Exists('$(LibTorchRoot)/share/cmake/Torch')"
                      Inputs="$(NativeDir)libscorch.cpp;$(NativeDir)libscorch_nn.cpp;$(NativeDir)libscorch_optim.cpp" Outputs="$(OutDir)libscorch.so">
                <Exec Command="cmake -S &quot;$(NativeDir)&quot; -B &quot;$(NativeBuildDir)&quot; -DCMAKE_BUILD_TYPE=Release -DSCORCH_BACKEND=CPU -DCMAKE_PREFIX_PATH=&quot;$(LibTorchRoot)&quot; -DSCORCH_SHIM=&quot;$(NativeDir)libscorch.cpp&quot; -DSCORCH_NN_SHIM=&quot;$(NativeDir)libscorch_nn.cpp&quot; -DSCORCH_OPTIM_SHIM=&quot;$(NativeDir)libscorch_optim.cpp&quot;" />
                <Exec Command="cmake --build &quot;$(NativeBuildDir)&quot; --config Release -j" />
                <Copy SourceFiles="$(NativeBuildDir)libscorch.so" DestinationFolder="$(OutDir)" />
              </Target>

              <!--
                Contribute the freshly built libscorch.so to the nupkg under the RID-scoped native
                path NuGet expects. Runs during pack (BeforeTargets="_GetPackageFiles") and only after
                BuildScorchNative has produced the .so.
              -->
              <Target Name="PackScorchNative"
                      DependsOnTargets="BuildScorchNative"
                      BeforeTargets="_GetPackageFiles"
                      Condition="Exists('$(OutDir)libscorch.so')">
                <ItemGroup>
                  <None Include="$(OutDir)libscorch.so"
                        Pack="true"
                        PackagePath="runtimes/linux-x64/native/" />
                </ItemGroup>
              </Target>

              <!--
                Fail the pack when the native output is missing (for example LibTorch absent) so we never
                ship a managed-only package. A plain dotnet build without LibTorch is unaffected because
                _GetPackageFiles only runs while packing.
              -->
              <Target Name="EnsureScorchNativePacked"
                      DependsOnTargets="BuildScorchNative"
                      BeforeTargets="_GetPackageFiles"
                      Condition="!Exists('$(OutDir)libscorch.so')">
                <Error Text="libscorch.so was not built, so the package would be managed-only. LibTorch was not found at '$(LibTorchRoot)/share/cmake/Torch'; set LibTorchRoot or LIBTORCH_ROOT to a CPU LibTorch so BuildScorchNative can produce runtimes/linux-x64/native/libscorch.so before packing." />
              </Target>

              <!-- Pack the consumer-side targets that copies libscorch.so next to every Linux consumer's output. -->
              <ItemGroup>
                <None Include="build/$(RootNamespace).targets" Pack="true" PackagePath="build/" />
              </ItemGroup>

            </Project>
            """;
    }

    /// <summary>
    /// Has no interpolation. $(MSBuildThisFileDirectory) is resolved in the consuming project,
    /// relative to the packaged build/ folder.
    /// </summary>
    private string BuildConsumerTargets()
    {
        return """
            <Project>

              <!--
                Copy the packaged native library next to every Linux consumer's output regardless of RID.
                Scorch is Linux-only, so this is guarded to Linux rather than resolved through a RID graph.
              -->
              <ItemGroup Condition="$([MSBuild]::IsOSPlatform('Linux'))">
                <None Include="$(MSBuildThisFileDirectory)../runtimes/linux-x64/native/libscorch.so">
                  <Link>libscorch.so</Link>
                  <CopyToOutputDirectory>PreserveNewest</CopyToOutputDirectory>
                  <Pack>false</Pack>
                  <Visible>false</Visible>
                </None>
              </ItemGroup>

            </Project>
            """;
    }

    /// <summary>
    /// The resource name must match the manifest name embedded in this assembly. A missing resource
    /// throws GeneratorException rather than returning null.
    /// </summary>
    private static string CMakeListsResource()
    {
        using var stream = typeof(OutputWriter).Assembly
            .GetManifestResourceStream("Scorch.Output.CMakeLists.txt")
            ?? throw new GeneratorException("embedded resource 'Scorch.Output.CMakeLists.txt' is missing.");
        using var reader = new StreamReader(stream, Utf8NoBom);
        return reader.ReadToEnd();
    }

    /// <summary>
    /// Converts backslashes to slashes and trims outer slashes, so "Native\\x.cpp" becomes
    /// "Native/x.cpp".
    /// </summary>
    private static string NormalizePath(string relativePath)
    {
        if (string.IsNullOrWhiteSpace(relativePath))
        {
            throw new GeneratorException("output file path must not be empty.");
        }

        var normalized = relativePath.Replace('\\', '/').Trim('/');
        // Rootedness is checked on the original input, so "/abs" is rejected even though trimming
        // would make it relative. "///" trims to empty and is rejected, and so is any ".."
        // segment, such as "a/../b".
        if (normalized.Length == 0 || Path.IsPathRooted(relativePath) || normalized.Split('/').Contains(".."))
        {
            throw new GeneratorException($"invalid output file path '{relativePath}'.");
        }

        return normalized;
    }

    /// <summary>
    /// Replaces CRLF before lone CR; the reverse order would turn "\r\n" into "\n\n". For example,
    /// "a\r\nb" becomes "a\nb\n", and an empty string becomes "\n".
    /// </summary>
    private static string NormalizeContent(string content)
    {
        var unix = content.Replace("\r\n", "\n").Replace("\r", "\n");
        return unix.EndsWith('\n') ? unix : unix + '\n';
    }
}

/// <summary>
/// The root namespace names the .csproj, the assembly and the targets file. The target framework
/// and language version are fixed.
/// </summary>
public sealed class ProjectSettings
{
    public ProjectSettings(string rootNamespace)
    {
        RootNamespace = rootNamespace;
    }

    public string RootNamespace { get; }
    public string TargetFramework => "net10.0";
    public string LangVersion => "14";
}
