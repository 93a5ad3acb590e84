// Stand-in for c10's Layout header, written by hand for scorch's tests.
#pragma once

namespace c10 {
enum class Layout : int8_t { Strided, Sparse, NumOptions };
} // namespace c10
