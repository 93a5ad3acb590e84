// Stand-in for c10's QScheme header, written by hand for scorch's tests: explicit values and a
// trailing comma.
#pragma once

namespace c10 {
enum class QScheme : uint8_t {
  PER_TENSOR_AFFINE = 0,
  PER_CHANNEL_AFFINE = 1,
  COMPILE_TIME_NUM_QSCHEMES = 5,
};
} // namespace c10
