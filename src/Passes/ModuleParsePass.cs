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
                    OptionsName = OptionsName(impl.Type, name),
                    Forward = sources.Forwards.GetValueOrDefault(implName),
                });
            }
        }
    }

    /// <summary>
    /// The options type the impl's own constructor takes, as in
    /// <c>explicit LinearImpl(const LinearOptions&amp; options_)</c>, unqualified. An impl that
    /// inherits its base's constructors instead, as in
    /// <c>using BatchNormImplBase&lt;1, BatchNorm1dImpl&gt;::BatchNormImplBase;</c>, is created
    /// through the constructor it inherits, which takes what torch names <c>&lt;Name&gt;Options</c>.
    /// Null when the impl does neither.
    /// </summary>
    private static string? OptionsName(ForwardParser.CppTypeDecl impl, string name)
    {
        var match = Regex.Match(impl.Body, @"\b" + impl.Name + @"\s*\(\s*(?:const\s+)?([\w:]*Options)\b");
        if (match.Success)
        {
            return match.Groups[1].Value.Split("::")[^1];
        }

        var inherits = impl.Base is not null &&
            Regex.IsMatch(impl.Body, @"\busing\s[^;=]*::\s*" + Regex.Escape(impl.Base) + @"\s*;");
        return inherits ? name + "Options" : null;
    }
}
