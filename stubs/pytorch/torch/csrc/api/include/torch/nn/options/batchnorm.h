// Stand-in for the C++ API's batch-norm options, written by hand for scorch's tests. Torch
// spells BatchNorm1dOptions as an alias of BatchNormOptions, which the options pass does not
// read; here it is a struct of its own, so BatchNorm1d is created from the options its
// inherited constructor takes.
#pragma once

namespace torch {
namespace nn {

struct TORCH_API BatchNorm1dOptions {
  /* implicit */ BatchNorm1dOptions(int64_t num_features);
  TORCH_ARG(int64_t, num_features);
  TORCH_ARG(double, eps) = 1e-5;
  TORCH_ARG(std::optional<double>, momentum) = 0.1;
  TORCH_ARG(bool, affine) = true;
};

} // namespace nn
} // namespace torch
