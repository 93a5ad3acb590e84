// Stand-in for the C++ API's adaptive log-softmax module, written by hand for scorch's tests:
// its forward returns a struct, whose fields become the out-parameters.
#pragma once

namespace torch {
namespace nn {

struct TORCH_API ASMoutput {
  ASMoutput(Tensor output_, double loss_);
  Tensor output;
  double loss;
};

class TORCH_API AdaptiveLogSoftmaxWithLossImpl : public Cloneable<AdaptiveLogSoftmaxWithLossImpl> {
 public:
  explicit AdaptiveLogSoftmaxWithLossImpl(AdaptiveLogSoftmaxWithLossOptions options_);
  ASMoutput forward(const Tensor& input, const Tensor& target);
};

TORCH_MODULE(AdaptiveLogSoftmaxWithLoss);

} // namespace nn
} // namespace torch
