// Stand-in for the C++ API's adaptive log-softmax options, written by hand for scorch's tests.
#pragma once

namespace torch {
namespace nn {

struct TORCH_API AdaptiveLogSoftmaxWithLossOptions {
  AdaptiveLogSoftmaxWithLossOptions(int64_t in_features, int64_t n_classes, std::vector<int64_t> cutoffs);
  TORCH_ARG(int64_t, in_features);
  TORCH_ARG(int64_t, n_classes);
  TORCH_ARG(std::vector<int64_t>, cutoffs);
  TORCH_ARG(double, div_value) = 4.;
};

} // namespace nn
} // namespace torch
