// Stand-in for the C++ API's recurrent-layer options, written by hand for scorch's tests.
#pragma once

namespace torch {
namespace nn {

struct TORCH_API GRUOptions {
  GRUOptions(int64_t input_size, int64_t hidden_size);
  TORCH_ARG(int64_t, input_size);
  TORCH_ARG(int64_t, hidden_size);
  TORCH_ARG(int64_t, num_layers) = 1;
  TORCH_ARG(double, dropout) = 0.0;
};

} // namespace nn
} // namespace torch
