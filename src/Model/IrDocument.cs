/*
 * Groups the intermediate representation into five typed collections, each created with the
 * document. The properties are get-only, so callers fill the collections in place rather than
 * replacing them. Module records may hold a ForwardModel, and operator records hold argument and
 * return lists.
 */
namespace Scorch.Model;

public sealed class IrDocument
{
  public IrCollection<EnumModel> Enums { get; } = new();
  public IrCollection<OperatorModel> Operators { get; } = new();
  public IrCollection<ModuleModel> Modules { get; } = new();
  public IrCollection<OptionsModel> Options { get; } = new();
  public IrCollection<OptimizerModel> Optimizers { get; } = new();
}

public sealed record ModuleModel(
    string Name) : INamed
{
  public string? ImplName { get; init; }
  public string? ImplBase { get; init; }
  public string? OptionsName { get; init; }
  public ForwardModel? Forward { get; init; }
}

public sealed record OperatorModel(
    string Name) : INamed
{
  public required string OpName { get; init; }
  /// <summary>
  /// Defaults to an empty string rather than null, so readers need no null check.
  /// </summary>
  public string OverloadName { get; init; } = "";
  public IReadOnlyList<ArgumentModel> Arguments { get; init; } = [];
  public IReadOnlyList<ReturnModel> Returns { get; init; } = [];
  public OperatorVariants Variants { get; init; } = OperatorVariants.Function;
}
