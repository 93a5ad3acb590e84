/*
 * Checks the C++ module shim that the generator emits, the reasons it gives for leaving a module
 * out, and the parsing of TORCH_ARG fields from options headers. The first test reads the
 * generated native file and matches exact signatures and statements. The second calls
 * ModuleEmit.SkipReason directly on hand-built models, so no generator run is needed. The third
 * feeds TorchArgParser a small header to show how comments and literals are handled. Each skip
 * reason is asserted as an exact string, so changing a message breaks these tests.
 */
using Scorch.Model;
using Scorch.Passes;
using Xunit;

namespace Scorch.Tests;

public class ModuleTests
{
    [Fact]
    public void ModuleShimBindsEachModuleOrSaysWhyNot()
    {
        // Only the module-shim pass is emitted here, and the native shim file is read back as one
        // string for substring matching.
        var shim = Cli.Read(Cli.Generate("--emit", "module-shim"), "Native/libscorch_nn.cpp");

        // The options fields are the parameters; the first ConstructorArity of them construct the options.
        Assert.Contains("int32_t scorch_Linear_create(int64_t in_features, int64_t out_features, bool bias, ModuleHandle** out)", shim);
        Assert.Contains("torch::nn::LinearOptions scorch_options(in_features, out_features);\n    scorch_options.bias(bias);", shim);
        Assert.Contains("int32_t scorch_Linear_forward(ModuleHandle* handle, TensorHandle* input, TensorHandle** scorch_out0)", shim);
        // Cloneable derives from Module virtually, so only a dynamic cast reaches the impl.
        Assert.Contains("std::dynamic_pointer_cast<torch::nn::LinearImpl>(handle->value);", shim);

        // A tuple return flattens to one out-parameter per member; a tensor with a default may be null.
        Assert.Contains("int32_t scorch_GRU_forward(ModuleHandle* handle, TensorHandle* input, TensorHandle* hx, TensorHandle** scorch_out0, TensorHandle** scorch_out1)", shim);
        Assert.Contains("scorch_module->forward(input->value, hx ? hx->value : at::Tensor())", shim);

        // A struct return flattens through its fields.
        Assert.Contains("TensorHandle* target, TensorHandle** scorch_out0, double* scorch_out1)", shim);
        Assert.Contains("*scorch_out1 = scorch_result.loss;", shim);

        // A forward inherited from the base; an inherited constructor takes <Name>Options, never none.
        Assert.Contains("int32_t scorch_BatchNorm1d_create(int64_t num_features, double eps, double momentum, bool momentum_has_value, bool affine, ModuleHandle** out)", shim);
        Assert.Contains("std::make_shared<torch::nn::BatchNorm1dImpl>(scorch_options)", shim);
        // This substring would appear if any module were built from a default-constructed impl, so
        // no module may fall back to an empty constructor.
        Assert.DoesNotContain("Impl>()", shim);
        Assert.Contains("int32_t scorch_BatchNorm1d_forward(ModuleHandle* handle, TensorHandle* input, TensorHandle** scorch_out0)", shim);

        // A list input, optional or not, has no plain value to hand forward.
        Assert.Contains("// skipped MaxUnpool1d: list forward parameter type 'std::optional<std::vector<int64_t>>'", shim);
        Assert.Contains("// skipped LSTM: list forward parameter type 'std::optional<std::tuple<Tensor, Tensor>>'", shim);
        // These names belong only to the skipped forwards, so finding them would mean a skipped
        // module still got code.
        Assert.DoesNotContain("output_size", shim);
        Assert.DoesNotContain("hx_opt", shim);
        Assert.DoesNotContain("Commented", shim);
    }

    [Fact]
    public void ModulesWithoutAForwardOrWithUnusableOptionsAreSkipped()
    {
        // Only L1LossOptions is in the parsed collection, so Conv1dOptions cannot be found below.
        var options = new IrCollection<OptionsModel>
        {
            new OptionsModel("L1LossOptions") { Fields = [new OptionsField("reduction_t", "reduction")] },
        };
        var tensorForward = new ForwardModel { Parameters = [new ForwardParameter("Tensor", "input")] };

        // The out value is not needed, so only the returned reason string is compared.
        string? Reason(ModuleModel module) => ModuleEmit.SkipReason(module, options, out _);

        Assert.Equal("no forward", Reason(new ModuleModel("Sequential")));
        // An unresolved forward's own reason is returned as it stands.
        Assert.Equal("unrecognized return type 'std::vector<Tensor>'", Reason(new ModuleModel("Split")
        {
            Forward = new ForwardModel { IsUnresolved = true, UnresolvedReason = "unrecognized return type 'std::vector<Tensor>'" },
        }));
        Assert.Equal("options struct 'Conv1dOptions' not parsed", Reason(new ModuleModel("Conv1d")
        {
            Forward = tensorForward, OptionsName = "Conv1dOptions",
        }));
        // The options struct is found here, but its reduction_t field is reported as enum-valued.
        Assert.Equal("enum-valued option field 'reduction_t'", Reason(new ModuleModel("L1Loss")
        {
            Forward = tensorForward, OptionsName = "L1LossOptions",
        }));
    }

    [Fact]
    public void CommentsAreNotReadButLiteralsAreKept()
    {
        // Parse takes the header text and a file name; Assert.Single requires exactly one options
        // model from this struct.
        var model = Assert.Single(TorchArgParser.Parse(
            "struct FooOptions {\n" +
            "  TORCH_ARG(std::string, path) = \"a//b /* c\";\n" +
            "  /* TORCH_ARG(int64_t, hidden) = 1; */\n" +
            "  TORCH_ARG(char, sep) = '/'; // TORCH_ARG(int64_t, after_comment)\n" +
            "  TORCH_ARG(int64_t, last) = 1'000;\n" +
            "};",
            "foo.h"));

        // The fields inside the block comment and after the line comment are dropped. The digit
        // separator in 1'000 is not read as the start of a char literal, so last is still found.
        Assert.Equal(["path", "sep", "last"], model.Fields.Select(f => f.Name));
        // Comment markers inside a string literal stay in the default text.
        Assert.Equal("\"a//b /* c\"", model.Fields[0].Default);
        Assert.Equal("'/'", model.Fields[1].Default);
    }
}
