// Stand-in for the C++ API's nn module headers, written by hand for scorch's tests: a module
// with options and a tensor forward. TORCH_MODULE(Commented) in a comment declares nothing.
#pragma once

namespace torch {
namespace nn {

class TORCH_API LinearImpl : public Cloneable<LinearImpl> {
 public:
  LinearImpl(int64_t in_features, int64_t out_features)
      : LinearImpl(LinearOptions(in_features, out_features)) {}
  explicit LinearImpl(const LinearOptions& options_);

  /// Applies the transformation; see forward(x) in the docs.
  Tensor forward(const Tensor& input);

  LinearOptions options;
  Tensor weight;
};

TORCH_MODULE(Linear);

} // namespace nn
} // namespace torch
