using System;
using System.Collections.Generic;
using System.Linq;
using Scorch.Model;

namespace Scorch.Marshalling;

/// <summary>The table mapping every schema-native type to its C ABI and managed wire types.</summary>
public static class TypeMap
{
    /// <summary>
    /// Resolves one <c>native_functions.yaml</c> type spelling against the table.
    /// </summary>
    /// <param name="schemaType">The verbatim spelling, e.g. <c>int[4]</c> or <c>Tensor?</c>.</param>
    /// <returns>The resolved marshalling metadata; <see cref="MarshalType.IsMapped"/> is <c>false</c> for an unrecognised spelling.</returns>
    public static MarshalType Resolve(string schemaType)
    {
        ArgumentNullException.ThrowIfNull(schemaType);

        // The base name: the leading run of letters.
        var cursor = 0;
        while (cursor < schemaType.Length && char.IsLetter(schemaType[cursor])) cursor++;
        var baseName = schemaType[..cursor];

        // A '?' straight after the base name: the value's optionality, or for a list its elements'.
        var optionalBeforeList = false;
        if (cursor < schemaType.Length && schemaType[cursor] == '?')
        {
            optionalBeforeList = true;
            cursor++;
        }

        // A list suffix.
        var isList = false;
        // Stays null for an open list such as "int[]"; only a spelled digit run like "int[4]"
        // fixes the length.
        int? fixedLength = null;
        if (cursor < schemaType.Length && schemaType[cursor] == '[')
        {
            isList = true;
            cursor++;
            var numberStart = cursor;
            while (cursor < schemaType.Length && char.IsDigit(schemaType[cursor])) cursor++;
            if (cursor > numberStart)
            {
                // The run holds only digits, so the parse never sees a sign, but a run too long
                // for an int throws OverflowException instead of coming back unmapped.
                fixedLength = int.Parse(schemaType[numberStart..cursor]);
            }

            if (cursor < schemaType.Length && schemaType[cursor] == ']')
            {
                cursor++;
            }
            else
            {
                // A bracket that never closes, as in "int[4", is an unrecognised spelling rather
                // than an error.
                return Unmapped(schemaType);
            }
        }

        // A '?' after the list bracket: the list is optional as a whole.
        var optionalAfterList = false;
        if (cursor < schemaType.Length && schemaType[cursor] == '?')
        {
            optionalAfterList = true;
            cursor++;
        }

        // Anything left over, an empty base such as "[2]" or "?int", or a base name missing from
        // the table leaves the spelling unmapped; no exception is thrown.
        if (cursor != schemaType.Length || baseName.Length == 0 || !Bases.TryGetValue(baseName, out var @base))
        {
            return Unmapped(schemaType);
        }

        // For a list only the trailing '?' makes the value optional: "int?[]" is a required list
        // of optional ints, "int[]?" an optional list.
        var isOptional = isList ? optionalAfterList : optionalBeforeList;
        var abiType = isList ? @base.ListAbi : @base.ScalarAbi;
        var managedType = isList ? @base.ListManaged : @base.ScalarManaged;

        // An optional list always takes the CLR '?' because arrays are reference types; an
        // optional handle stays a bare nint, so "Tensor?" maps to "nint".
        if (isOptional && (isList || @base.NullableManaged))
        {
            managedType += "?";
        }

        return new MarshalType
        {
            SchemaType = schemaType,
            Category = @base.Category,
            AbiType = abiType,
            ManagedType = managedType,
            IsList = isList,
            FixedLength = fixedLength,
            IsOptional = isOptional,
            // A '?' before the list bracket makes the list's elements optional.
            ElementOptional = isList && optionalBeforeList,
        };
    }

    /// <summary>
    /// The schema types among an operator universe's arguments and returns that do not resolve.
    /// </summary>
    /// <param name="operators">The universe surveyed.</param>
    /// <returns>Ordinally sorted and distinct - a reviewable list.</returns>
    public static IReadOnlyList<string> UnmappedTypes(IEnumerable<OperatorModel> operators)
    {
        ArgumentNullException.ThrowIfNull(operators);

        // The sorted set both removes duplicate spellings and orders them ordinally, so the list
        // comes out the same from run to run.
        var unmapped = new SortedSet<string>(StringComparer.Ordinal);
        foreach (var op in operators)
        {
            foreach (var argument in op.Arguments)
            {
                if (!Resolve(argument.Type).IsMapped)
                {
                    unmapped.Add(argument.Type);
                }
            }

            foreach (var @return in op.Returns)
            {
                if (!Resolve(@return.Type).IsMapped)
                {
                    unmapped.Add(@return.Type);
                }
            }
        }

        // The result is a copy, so callers never see or change the set.
        return [.. unmapped];
    }

    // *** The option-holder composite family -----------------------------------------------------

    /// <summary>
    /// Resolves one holder field's verbatim C++ type text against the family's scalar and
    /// container rules.
    /// </summary>
    /// <param name="cppType">
    /// The verbatim member type, e.g. <c>std::optional&lt;torch::Device&gt;</c> or
    /// <c>ExpandingArray&lt;2&gt;</c>.
    /// </param>
    /// <returns>
    /// The same metadata shape <see cref="Resolve"/> returns; <see cref="MarshalType.IsMapped"/>
    /// is <c>false</c> for an unrecognised spelling.
    /// </returns>
    public static MarshalType ResolveField(string cppType)
    {
        ArgumentNullException.ThrowIfNull(cppType);

        // Whitespace runs collapse to single spaces before the type is matched.
        return ResolveFieldCore(
            string.Join(' ', cppType.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries)),
            cppType);
    }

    /// <summary>
    /// The distinct verbatim <see cref="OptionsField.Type"/> values among an option catalog's
    /// fields that do not resolve through <see cref="ResolveField"/>.
    /// </summary>
    /// <param name="options">The catalog surveyed.</param>
    /// <returns>Ordinally sorted and distinct - a reviewable list.</returns>
    public static IReadOnlyList<string> UnmappedOptionFieldTypes(IEnumerable<OptionsModel> options)
    {
        ArgumentNullException.ThrowIfNull(options);

        var unmapped = new SortedSet<string>(StringComparer.Ordinal);
        foreach (var group in options)
        {
            foreach (var field in group.Fields)
            {
                if (!ResolveField(field.Type).IsMapped)
                {
                    unmapped.Add(field.Type);
                }
            }
        }

        return [.. unmapped];
    }

    private static MarshalType ResolveFieldCore(string type, string original)
    {
        // std::optional<T>: the inner type's wire, flagged optional.
        if (TryUnwrap(type, "std::optional<", out var optionInner))
        {
            // The recursion lets std::optional wrap any shape this method knows, a vector or an
            // ExpandingArray included.
            var inner = ResolveFieldCore(optionInner, optionInner);
            if (!inner.IsMapped)
            {
                // The original outer spelling is reported, not the inner one, so the unmapped
                // survey lists the field's text as written.
                return Unmapped(original);
            }

            // A list or a nullable-managed scalar surfaces CLR-nullable.
            var optionalManaged = inner.ManagedType;
            // The EndsWith check keeps a nested optional from gaining a second '?'; handle
            // categories stay a bare nint.
            if (!inner.IsOptional && (inner.IsList || IsNullableManaged(inner.Category)) && !optionalManaged.EndsWith('?'))
            {
                optionalManaged += "?";
            }

            return inner with
            {
                SchemaType = original,
                ManagedType = optionalManaged,
                IsOptional = true,
            };
        }

        // std::vector<T>: a variable-length list.
        if (TryUnwrap(type, "std::vector<", out var vectorInner))
        {
            // An element type that does not resolve makes AsList return the whole vector as
            // unmapped.
            return AsList(ResolveScalarField(vectorInner), original, fixedLength: null);
        }

        // std::tuple<T, T>: a homogeneous list whose length is the tuple's arity.
        if (TryUnwrap(type, "std::tuple<", out var tupleInner))
        {
            return ResolveTuple(tupleInner, original);
        }

        // ExpandingArray<N>: an int64_t list whose fixed length is N when N is a literal.
        if (TryUnwrap(type, "ExpandingArray<", out var arrayInner))
        {
            return AsList(
                new ScalarField(MarshalCategory.Int64, "int64_t", "long"),
                original,
                int.TryParse(arrayInner, out var count) ? count : null);
        }

        // ExpandingArrayDouble: a double list of open length.
        if (type == "ExpandingArrayDouble")
        {
            return AsList(new ScalarField(MarshalCategory.Double, "double", "double"), original, fixedLength: null);
        }

        var scalar = TryResolveScalarField(type);
        return scalar is not null ? Scalar(scalar, original) : Unmapped(original);
    }

    /// <summary>
    /// The tuple resolution: every spelled element must resolve to the <i>same</i> category,
    /// whose scalar wire then drives the list shape.
    /// </summary>
    private static MarshalType ResolveTuple(string inner, string original)
    {
        var elements = SplitTopLevel(inner);
        if (elements.Count == 0)
        {
            // An empty tuple, "std::tuple<>", has no element type to carry and stays unmapped.
            return Unmapped(original);
        }

        var first = TryResolveScalarField(elements[0]);
        if (first is null)
        {
            return Unmapped(original);
        }

        // This starts again at the first element; that is redundant, not wrong.
        foreach (var element in elements)
        {
            var resolved = TryResolveScalarField(element);
            // Mixed categories cannot share one array type: "std::tuple<int64_t, double>" is
            // unmapped, while "std::tuple<int64_t, int64_t>" gives long[] with fixed length 2.
            if (resolved is null || resolved.Category != first.Category)
            {
                return Unmapped(original);
            }
        }

        // The element count becomes the fixed length, so a three-element tuple fixes it at 3.
        return AsList(first, original, fixedLength: elements.Count);
    }

    /// <summary>The scalar field resolution, with an unmapped field in place of no match.</summary>
    private static ScalarField ResolveScalarField(string type) =>
        TryResolveScalarField(type) ?? new ScalarField(MarshalCategory.Unmapped, string.Empty, string.Empty);

    /// <summary>
    /// The scalar element-type table, with the enum-valued spellings of
    /// <see cref="EnumValuedOptionTypes"/> as one-byte enums.
    /// </summary>
    private static ScalarField? TryResolveScalarField(string type)
    {
        var stripped = type.Trim();
        // The prefixes are tried in array order, each at most once, so "torch::nn::Foo" loses both
        // qualifiers while "nn::torch::Foo" keeps "torch::".
        foreach (var prefix in QualifierPrefixes)
        {
            if (stripped.StartsWith(prefix, StringComparison.Ordinal))
            {
                stripped = stripped[prefix.Length..];
            }
        }

        // Both the raw and the stripped spelling are checked, so a qualified enum type such as
        // "torch::nn::reduction_t" is still found.
        if (EnumValuedOptionTypes.Contains(type) || EnumValuedOptionTypes.Contains(stripped))
        {
            return new ScalarField(MarshalCategory.Enum, "int8_t", "sbyte");
        }

        return stripped switch
        {
            "int64_t" or "int" or "size_t" or "long" => new ScalarField(MarshalCategory.Int64, "int64_t", "long"),
            "int32_t" => new ScalarField(MarshalCategory.Int32, "int32_t", "int"),
            "int16_t" or "short" => new ScalarField(MarshalCategory.Int16, "int16_t", "short"),
            "int8_t" or "char" => new ScalarField(MarshalCategory.Int8, "int8_t", "sbyte"),
            "uint64_t" => new ScalarField(MarshalCategory.UInt64, "uint64_t", "ulong"),
            "uint32_t" => new ScalarField(MarshalCategory.UInt32, "uint32_t", "uint"),
            "uint16_t" => new ScalarField(MarshalCategory.UInt16, "uint16_t", "ushort"),
            "uint8_t" => new ScalarField(MarshalCategory.UInt8, "uint8_t", "byte"),
            "double" => new ScalarField(MarshalCategory.Double, "double", "double"),
            "float" => new ScalarField(MarshalCategory.Float, "float", "float"),
            "bool" => new ScalarField(MarshalCategory.Boolean, "bool", "bool"),
            "std::string" => new ScalarField(MarshalCategory.String, "const char*", "string"),
            // A tensor element rides the tensor handle's ABI type.
            "Tensor" => new ScalarField(MarshalCategory.Handle, "TensorHandle*", "nint"),
            // The dtype spellings: an int8_t discriminant with the managed enum type.
            "Dtype" or "ScalarType" => new ScalarField(MarshalCategory.Enum, "int8_t", "ScalarType"),
            _ => null,
        };
    }

    /// <summary>A scalar field's marshalling metadata.</summary>
    private static MarshalType Scalar(ScalarField field, string original) =>
        new()
        {
            SchemaType = original,
            Category = field.Category,
            AbiType = field.Abi,
            ManagedType = field.Managed,
        };

    /// <summary>
    /// The list shape over a scalar field: a <c>const T*</c> on the ABI side and an array on the
    /// managed side.
    /// </summary>
    private static MarshalType AsList(ScalarField field, string original, int? fixedLength)
    {
        // An unmapped element type carries no list at all.
        if (field.Category == MarshalCategory.Unmapped)
        {
            // AsList is the one place where an unmapped element turns the whole container
            // unmapped.
            return Unmapped(original);
        }

        return new MarshalType
        {
            SchemaType = original,
            Category = field.Category,
            AbiType = "const " + field.Abi + "*",
            ManagedType = field.Managed + "[]",
            IsList = true,
            FixedLength = fixedLength,
        };
    }

    /// <summary>Whether a scalar field's managed type may take the CLR <c>?</c> spelling.</summary>
    /// <remarks>
    /// Every category does except the handle categories, whose managed type is a bare <c>nint</c>.
    /// </remarks>
    private static bool IsNullableManaged(MarshalCategory category) =>
        category is not (MarshalCategory.Handle or MarshalCategory.OpaqueHandle);

    /// <summary>The inner text of an <paramref name="open"/>...<c>></c> container spelling, or <c>false</c> for any other shape.</summary>
    private static bool TryUnwrap(string type, string open, out string inner)
    {
        // Only a spelling that both opens with the prefix and ends in '>' unwraps; the inner text
        // keeps any nested brackets.
        if (type.StartsWith(open, StringComparison.Ordinal) && type.EndsWith('>'))
        {
            // The prefix already includes its '<', so this range drops both the prefix and the
            // closing '>'.
            inner = type[open.Length..^1].Trim();
            return true;
        }

        inner = string.Empty;
        return false;
    }

    /// <summary>Splits joined type text at top-level commas, tracking <c>&lt;</c>/<c>&gt;</c> nesting depth.</summary>
    private static IReadOnlyList<string> SplitTopLevel(string inner)
    {
        var parts = new List<string>();
        var depth = 0;
        var start = 0;
        for (var i = 0; i < inner.Length; i++)
        {
            switch (inner[i])
            {
                case '<':
                    depth++;
                    break;
                case '>':
                    depth--;
                    break;
                // Commas inside nested brackets, as in "std::tuple<std::vector<int>, int>", do not
                // split at depth 0.
                case ',' when depth == 0:
                    parts.Add(inner[start..i].Trim());
                    start = i + 1;
                    break;
            }
        }

        // The final element, trimmed like the ones the commas delimit.
        var last = inner[start..].Trim();
        // A trailing comma or an empty inner text adds no empty element.
        if (last.Length > 0)
        {
            parts.Add(last);
        }

        return parts;
    }

    /// <summary>
    /// Unmapped results carry empty ABI and managed types; callers test IsMapped, not these
    /// strings.
    /// </summary>
    private static MarshalType Unmapped(string schemaType) =>
        new()
        {
            SchemaType = schemaType,
            Category = MarshalCategory.Unmapped,
            AbiType = string.Empty,
            ManagedType = string.Empty,
        };

    /// <summary>
    /// The type table: each base name's scalar and list wires, and whether its scalar
    /// managed type takes a <c>?</c> when optional.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, BaseMapping> Bases = new Dictionary<string, BaseMapping>(StringComparer.Ordinal)
    {
        // Handle row: a tensor's generated methods pass its handle, the C ABI's nint, straight down.
        ["Tensor"] = new BaseMapping(MarshalCategory.Handle, "TensorHandle*", "nint", "TensorHandle**", "nint[]", NullableManaged: false),

        // Scalar and Device parameters ride their own ScorchScalar and ScorchDevice wrappers.
        ["Scalar"] = new BaseMapping(MarshalCategory.Scalar, "ScorchScalar", "ScorchScalar", "const ScorchScalar*", "ScorchScalar[]", NullableManaged: true),
        ["int"] = new BaseMapping(MarshalCategory.Int64, "int64_t", "long", "const int64_t*", "long[]", NullableManaged: true),
        ["SymInt"] = new BaseMapping(MarshalCategory.Int64, "int64_t", "long", "const int64_t*", "long[]", NullableManaged: true),
        ["float"] = new BaseMapping(MarshalCategory.Double, "double", "double", "const double*", "double[]", NullableManaged: true),

        ["bool"] = new BaseMapping(MarshalCategory.Boolean, "bool", "bool", "const bool*", "bool[]", NullableManaged: true),
        ["SymBool"] = new BaseMapping(MarshalCategory.Boolean, "bool", "bool", "const bool*", "bool[]", NullableManaged: true),

        // String rows: ABI side is a NUL-terminated UTF-8 const char*, managed side a .NET string.
        ["str"] = new BaseMapping(MarshalCategory.String, "const char*", "string", "const char* const*", "string[]", NullableManaged: true),

        // Dtype/layout/memory-format/quantizer enums are plain int8_t returns and parameters.
        ["ScalarType"] = new BaseMapping(MarshalCategory.Enum, "int8_t", "ScalarType", "const int8_t*", "ScalarType[]", NullableManaged: true),
        ["Layout"] = new BaseMapping(MarshalCategory.Enum, "int8_t", "Layout", "const int8_t*", "Layout[]", NullableManaged: true),
        ["MemoryFormat"] = new BaseMapping(MarshalCategory.Enum, "int8_t", "MemoryFormat", "const int8_t*", "MemoryFormat[]", NullableManaged: true),
        ["QScheme"] = new BaseMapping(MarshalCategory.Enum, "int8_t", "QScheme", "const int8_t*", "QScheme[]", NullableManaged: true),

        ["Device"] = new BaseMapping(MarshalCategory.Device, "ScorchDevice", "ScorchDevice", "const ScorchDevice*", "ScorchDevice[]", NullableManaged: true),
        ["DeviceIndex"] = new BaseMapping(MarshalCategory.Int8, "int8_t", "sbyte", "const int8_t*", "sbyte[]", NullableManaged: true),

        ["Generator"] = new BaseMapping(MarshalCategory.OpaqueHandle, "GeneratorHandle*", "nint", "GeneratorHandle**", "nint[]", NullableManaged: false),
        ["Storage"] = new BaseMapping(MarshalCategory.OpaqueHandle, "StorageHandle*", "nint", "StorageHandle**", "nint[]", NullableManaged: false),
        ["Stream"] = new BaseMapping(MarshalCategory.OpaqueHandle, "StreamHandle*", "nint", "StreamHandle**", "nint[]", NullableManaged: false),
    };

    /// <summary>
    /// The fields of the <c>TensorOptions</c> argument, in declaration order.
    /// </summary>
    /// <remarks>
    /// Kept out of <see cref="Bases"/>: <c>TensorOptions</c> has no row of its own.
    /// </remarks>
    public static readonly IReadOnlyList<string> TensorOptionsFields =
    [
        "dtype",
        "layout",
        "device",
        "requires_grad",
    ];

    /// <summary>
    /// The enum-valued option types a holder field may carry; each marshals as a one-byte enum.
    /// </summary>
    public static readonly IReadOnlySet<string> EnumValuedOptionTypes = new HashSet<string>(StringComparer.Ordinal)
    {
        "reduction_t",
        "mode_t",
        "padding_mode_t",
        "conv_padding_mode_t",
        "nonlinearity_t",
        "activation_t",
        "rnn_options_base_mode_t",
        "EmbeddingBagMode",
    };

    /// <summary>
    /// Order matters: "torch::" is stripped before "nn::", so "torch::nn::X" reduces to "X".
    /// </summary>
    private static readonly string[] QualifierPrefixes = ["torch::", "at::", "c10::", "nn::"];

    private sealed record BaseMapping(MarshalCategory Category, string ScalarAbi, string ScalarManaged, string ListAbi, string ListManaged, bool NullableManaged);

    private sealed record ScalarField(MarshalCategory Category, string Abi, string Managed);
}
