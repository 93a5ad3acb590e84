using System.Text.RegularExpressions;
using Scorch.Engine;
using Scorch.Model;

namespace Scorch.Passes;

/// <summary>
/// Places one <see cref="ModuleModel"/> into the IR per <c>TORCH_MODULE(Name)</c> whose
/// <c>NameImpl</c> class the nn module headers declare, in header order, with the forward the
/// forward pass resolved for that class.
/// </summary>
public sealed class ModuleParsePass : IPass
{
    private static readonly Regex TorchModule = new(@"\bTORCH_MODULE\s*\(\s*([A-Za-z_]\w*)\s*\)", RegexOptions.Compiled);

    public string Name => "modules";

    public PassPhase Phase => PassPhase.Parse;

    public IReadOnlyList<string> DependsOn => ["forward"];

    public void Run(PassContext context)
    {
        var sources = context.Ir.Section<ModuleSources>();
        foreach (var text in sources.Texts)
        {
            foreach (Match match in TorchModule.Matches(CppSource.StripComments(text)))
            {
                var name = match.Groups[1].Value;
                var implName = name + "Impl";
                if (!sources.Types.TryGetValue(implName, out var impl))
                {
                    continue;
                }

                context.Ir.Document.Modules.Add(new ModuleModel(name)
                {
                    ImplName = implName,
                    ImplBase = impl.Type.RawBase,
                    OptionsName = OptionsName(impl.Type.Body, implName),
                    Forward = sources.Forwards.GetValueOrDefault(implName),
                });
            }
        }
    }

    /// <summary>
    /// The options type the impl's own constructor takes, as in
    /// <c>explicit LinearImpl(const LinearOptions&amp; options_)</c>, unqualified; null when no
    /// constructor in the body takes one.
    /// </summary>
    private static string? OptionsName(string body, string implName)
    {
        var match = Regex.Match(body, @"\b" + implName + @"\s*\(\s*(?:const\s+)?([\w:]*Options)\b");
        return match.Success ? match.Groups[1].Value.Split("::")[^1] : null;
    }
}
