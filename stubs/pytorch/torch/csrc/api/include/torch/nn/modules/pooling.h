// Stand-in for the C++ API's pooling modules, written by hand for scorch's tests: MaxUnpool1d's
// forward takes an optional list, which the shim cannot hand on, so it is skipped.
#pragma once

namespace torch {
namespace nn {

template <size_t D, typename Derived>
class TORCH_API MaxUnpoolImpl : public torch::nn::Cloneable<Derived> {
 public:
  explicit MaxUnpoolImpl(const MaxUnpoolOptions<D>& options_);
};

class TORCH_API MaxUnpool1dImpl : public MaxUnpoolImpl<1, MaxUnpool1dImpl> {
 public:
  using MaxUnpoolImpl<1, MaxUnpool1dImpl>::MaxUnpoolImpl;
  Tensor forward(
      const Tensor& input,
      const Tensor& indices,
      const std::optional<std::vector<int64_t>>& output_size = std::nullopt);
};

TORCH_MODULE(MaxUnpool1d);

} // namespace nn
} // namespace torch
