// Stand-in for the C++ API's nn options header, written by hand for scorch's tests: TORCH_ARG
// structs in the form the options pass reads. TORCH_ARG(int64_t, in_comment) in a comment is
// not a field.
#pragma once

namespace torch {
namespace nn {

struct TORCH_API LinearOptions {
  LinearOptions(int64_t in_features, int64_t out_features);
  TORCH_ARG(int64_t, in_features);
  TORCH_ARG(int64_t, out_features);
  /* whether an additive bias is learned */
  TORCH_ARG(bool, bias) = true;
};

} // namespace nn
} // namespace torch
