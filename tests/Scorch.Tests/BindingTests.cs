using Xunit;

namespace Scorch.Tests;

/// <summary>The operator and optimizer jobs: each C entry point and its P/Invoke take the same shapes.</summary>
public class BindingTests
{
    [Fact]
    public void OperatorShimAndBindingsAgree()
    {
        var output = Cli.Generate();
        var shim = Cli.Read(output, "Native/libscorch.cpp");
        var native = Cli.Read(output, "NativeMethods.cs");
        var operators = Cli.Read(output, "Operators.cs");

        // An optional value crosses as the value plus a one-byte presence flag.
        Assert.Contains("int32_t scorch_clamp(TensorHandle* self, ScorchScalar min, bool min_has_value, ScorchScalar max, bool max_has_value, TensorHandle** scorch_out0)", shim);
        Assert.Contains("int clamp(nint self, ScorchScalar min, [MarshalAs(UnmanagedType.U1)] bool min_has_value, ScorchScalar max, [MarshalAs(UnmanagedType.U1)] bool max_has_value, out nint scorch_out0);", native);
        Assert.Contains("NativeMethods.clamp(self, min.GetValueOrDefault(), min.HasValue, max.GetValueOrDefault(), max.HasValue, out var scorch_out0)", operators);

        // A list is a pointer and a length; a C# keyword stays a legal name.
        Assert.Contains("int cat(nint[] tensors, long tensors_len, long dim, out nint scorch_out0);", native);
        Assert.Contains("public static nint abs_out(nint self, nint @out)", operators);
        Assert.Contains("at::abs_out(out->value, self->value)", shim);

        // The method-only operator is called on its tensor; a bool return is one byte.
        Assert.Contains("self->value.is_same_size(other->value)", shim);
        Assert.Contains("[MarshalAs(UnmanagedType.U1)] out bool scorch_out0", native);
        Assert.Contains("public static (nint, nint) max_dim(nint self, long dim, bool keepdim)", operators);

        foreach (var file in new[] { shim, native, operators })
            Assert.Contains("// skipped refine_names: unmapped type 'Dimname?[]'", file);
    }

    [Fact]
    public void OptimizerShimAndBindingsAgree()
    {
        var output = Cli.Generate();
        var shim = Cli.Read(output, "Native/libscorch_optim.cpp");
        var native = Cli.Read(output, "NativeMethods.Optimizers.cs");
        var optimizers = Cli.Read(output, "Optimizers.cs");

        // betas is a typedef of a two-double tuple: a pointer and a length, rebuilt as a tuple.
        Assert.Contains("int32_t scorch_Adam_create(TensorHandle** params, int64_t params_len, double lr, const double* betas, int64_t betas_len, double eps, bool amsgrad, OptimizerHandle** out)", shim);
        Assert.Contains("scorch_options.betas(std::make_tuple(betas[0], betas[1]));", shim);
        Assert.Contains("int Adam_create(nint[] @params, long params_len, double lr, double[] betas, long betas_len, double eps, [MarshalAs(UnmanagedType.U1)] bool amsgrad, out nint scorch_out);", native);
        Assert.Contains("public static Adam Create(nint[] @params, double lr, double[] betas, double eps, bool amsgrad)", optimizers);

        // The first ConstructorArity fields construct the options; the rest go through setters.
        Assert.Contains("torch::optim::SGDOptions scorch_options(lr);\n    scorch_options.momentum(momentum);", shim);
    }
}
