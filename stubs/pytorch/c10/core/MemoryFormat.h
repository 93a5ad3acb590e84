// Stand-in for c10's MemoryFormat header, written by hand for scorch's tests.
#pragma once

namespace c10 {
enum class MemoryFormat : int8_t {
  Contiguous,
  Preserve,
  ChannelsLast,
  NumOptions
};
} // namespace c10
