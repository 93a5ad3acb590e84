// Stand-in for the C++ API's batch-norm modules, written by hand for scorch's tests:
// BatchNorm1dImpl declares no forward of its own and inherits its base's.
#pragma once

namespace torch {
namespace nn {

template <size_t D, typename Derived>
class BatchNormImplBase : public NormImplBase<D, Derived, BatchNormOptions> {
 public:
  using NormImplBase<D, Derived, BatchNormOptions>::NormImplBase;
  Tensor forward(const Tensor& input) {
    return input;
  }
};

class TORCH_API BatchNorm1dImpl : public BatchNormImplBase<1, BatchNorm1dImpl> {
 public:
  using BatchNormImplBase<1, BatchNorm1dImpl>::BatchNormImplBase;
};

TORCH_MODULE(BatchNorm1d);

} // namespace nn
} // namespace torch
