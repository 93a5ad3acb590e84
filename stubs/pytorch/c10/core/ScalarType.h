// Stand-in for c10's ScalarType header, written by hand for scorch's tests. As in c10, the
// members come from an X-macro whose entries are `_(cpp_type, Name)`; this list is shorter.
#pragma once

namespace c10 {

#define AT_FORALL_SCALAR_TYPES_WITH_COMPLEX_AND_QINTS(_) \
  _(uint8_t, Byte) /* 0 */                               \
  _(int8_t, Char)                                        \
  _(int16_t, Short)                                      \
  _(int, Int)                                            \
  _(int64_t, Long)                                       \
  _(at::Half, Half)                                      \
  _(float, Float)                                        \
  _(double, Double)

enum class ScalarType : int8_t {
#define DEFINE_ENUM(_1, n) n,
  AT_FORALL_SCALAR_TYPES_WITH_COMPLEX_AND_QINTS(DEFINE_ENUM)
#undef DEFINE_ENUM
      Undefined,
  NumOptions
};

} // namespace c10
