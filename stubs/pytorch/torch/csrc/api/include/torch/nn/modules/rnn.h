// Stand-in for the C++ API's recurrent modules, written by hand for scorch's tests: GRU's
// forward returns a tuple and takes a tensor with a default; LSTM's takes an optional tuple,
// which the type map reads as a list the shim cannot hand on, so it is skipped.
#pragma once

namespace torch {
namespace nn {

class TORCH_API GRUImpl : public Cloneable<GRUImpl> {
 public:
  explicit GRUImpl(const GRUOptions& options_);
  std::tuple<Tensor, Tensor> forward(const Tensor& input, Tensor hx = {});
};

TORCH_MODULE(GRU);

class TORCH_API LSTMImpl : public Cloneable<LSTMImpl> {
 public:
  explicit LSTMImpl(const LSTMOptions& options_);
  std::tuple<Tensor, std::tuple<Tensor, Tensor>> forward(
      const Tensor& input,
      std::optional<std::tuple<Tensor, Tensor>> hx_opt = {});
};

TORCH_MODULE(LSTM);

} // namespace nn
} // namespace torch
