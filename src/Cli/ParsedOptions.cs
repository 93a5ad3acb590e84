namespace Scorch.Cli;

/// <summary>The validated options of one command line, keyed by option name (without leading <c>--</c>).</summary>
public sealed class ParsedOptions
{
    private readonly System.Collections.Generic.IReadOnlyDictionary<string, string> _values;

    private ParsedOptions(System.Collections.Generic.IReadOnlyDictionary<string, string> values) => _values = values;

    /// <summary>The value of <paramref name="name"/>, or <see langword="null"/> when absent.</summary>
    public string? Value(string name) => _values.TryGetValue(name, out var value) ? value : null;

    /// <summary>The value of the required <paramref name="name"/>.</summary>
    /// <exception cref="GeneratorException">The option was not supplied.</exception>
    public string Required(string name) =>
        Value(name) ?? throw new GeneratorException($"missing required option --{name}.");

    /// <summary>
    /// Parses <c>--name value</c> and <c>--name=value</c> arguments, rejecting anything not
    /// named in <paramref name="known"/>. Only value options exist, so no position in the
    /// token stream is ambiguous.
    /// </summary>
    public static ParsedOptions Parse(
        System.Collections.Generic.IReadOnlyList<string> args,
        System.Collections.Generic.IReadOnlySet<string> known)
    {
        var values = new System.Collections.Generic.Dictionary<string, string>(System.StringComparer.Ordinal);

        for (var i = 0; i < args.Count; i++)
        {
            var token = args[i];
            if (!token.StartsWith("--", StringComparison.Ordinal))
                throw new GeneratorException($"unexpected argument '{token}'.");

            // Whatever follows the two dashes, even nothing, is taken as the option name; a bare
            // "--" is therefore an option with an empty name.
            var name = token[2..];
            string value;
            var equals = name.IndexOf('=');
            // Splits at the first '=', so "--ns=a=b" gives name "ns" and value "a=b", and an empty
            // value is allowed.
            if (equals >= 0)
            {
                value = name[(equals + 1)..];
                name = name[..equals];
            }
            else
            {
                // The next token is taken as the value even when it starts with "--", so "--output
                // --pass" sets output to "--pass".
                if (++i >= args.Count)
                    throw new GeneratorException($"option --{name} requires a value.");
                value = args[i];
            }

            // Checked only after the value is consumed, so the whole --name=value form is read
            // before the name is validated.
            if (!known.Contains(name))
                throw new GeneratorException($"unknown option --{name}.");
            // Repeating an option is an error, not a last-one-wins override.
            if (!values.TryAdd(name, value))
                throw new GeneratorException($"option --{name} specified more than once.");
        }

        return new ParsedOptions(values);
    }
}
