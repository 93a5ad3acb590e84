namespace Scorch.Passes;

using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Scorch.Engine;
using Scorch.Model;

/// <summary>
/// The parse-phase pass that reads <c>native_functions.yaml</c>, parses each C++
/// schema, and populates the IR's operators collection with the result.
/// </summary>
/// <remarks>
/// <para>
/// <b>The parsed format.</b> <c>native_functions.yaml</c> is a list of schema entries,
/// each a sequence item beginning <c>- func: &lt;schema&gt;</c> and optionally carrying
/// indented fields. Of those, only <c>variants: &lt;kind, kind...&gt;</c> is read; an
/// entry without it resolves to <c>function</c>. The schema string itself is parsed
/// through <see cref="FunctionSchemaParser"/>.
/// </para>
/// </remarks>
public sealed class OperatorParsePass : IPass
{
    /// <summary>
    /// Anchored at column 0 so only top-level list items start an entry; the lazy group plus
    /// trailing \s* keeps trailing spaces out of the schema.
    /// </summary>
    private static readonly Regex Func = new(@"^-\s*func:\s*(.+?)\s*$", RegexOptions.Compiled);
    private static readonly Regex Variants = new(@"^\s+variants:\s*(.+?)\s*$", RegexOptions.Compiled);

    /// <inheritdoc/>
    public string Name => "operators";

    /// <inheritdoc/>
    public PassPhase Phase => PassPhase.Parse;

    /// <inheritdoc/>
    public void Run(PassContext context)
    {
        var operators = context.Ir.Document.Operators;

        foreach (var (schema, variants) in ReadEntries(File.ReadLines(context.Source.NativeFunctionsYaml)))
        {
            operators.Add(FunctionSchemaParser.Parse(schema, variants));
        }
    }

    /// <summary>Reads the schema entries — each <c>func:</c> with its resolved <c>variants:</c> — from the document's lines; an entry with no <c>variants:</c> field resolves to <c>function</c>.</summary>
    /// <param name="lines">The document's lines.</param>
    private static IEnumerable<(string Schema, OperatorVariants Variants)> ReadEntries(
        IEnumerable<string> lines)
    {
        string? schema = null;
        var variants = OperatorVariants.Function;

        foreach (var raw in lines)
        {
            var line = StripComment(raw);

            var func = Func.Match(line);
            if (func.Success)
            {
                if (schema != null)
                {
                    // A new func: line closes the previous entry, so each entry is yielded only
                    // once its full block, including any later variants: line, has been read.
                    yield return (schema, variants);
                }

                schema = func.Groups[1].Value;
                // Reset per entry so one entry's variants never carry into the next.
                variants = OperatorVariants.Function;
                continue;
            }

            // A variants: line before the first func: belongs to no entry and is ignored.
            if (schema != null)
            {
                var candidate = Variants.Match(line);
                if (candidate.Success)
                {
                    variants = ParseVariants(candidate.Groups[1].Value);
                }
            }
        }

        // The last entry has no following func: line to close it, so it is flushed here. An empty
        // file yields nothing.
        if (schema != null)
        {
            yield return (schema, variants);
        }
    }

    /// <summary>Converts a <c>variants:</c> value (a comma-separated <c>function</c>/<c>method</c> list) into the overload-kind flags.</summary>
    /// <param name="value">The <c>variants:</c> value.</param>
    private static OperatorVariants ParseVariants(string value)
    {
        // Starts empty so the result holds only the listed kinds; an empty or all-comma list
        // yields None, not Function.
        var variants = OperatorVariants.None;

        foreach (var part in value.Split(
                     ',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            variants |= part switch
            {
                "function" => OperatorVariants.Function,
                "method" => OperatorVariants.Method,
                _ => throw new GeneratorException($"unknown operator variant '{part}'."),
            };
        }

        return variants;
    }

    /// <summary>Strips a trailing YAML comment.</summary>
    /// <param name="line">The raw line.</param>
    private static string StripComment(string line)
    {
        // Scans every '#', not just the first, so a '#' glued to text (e.g. "a#b") survives. Only
        // a '#' at column 0 or after whitespace starts a comment.
        for (var index = line.IndexOf('#'); index >= 0; index = line.IndexOf('#', index + 1))
        {
            if (index == 0 || char.IsWhiteSpace(line[index - 1]))
            {
                return line[..index];
            }
        }

        return line;
    }
}
