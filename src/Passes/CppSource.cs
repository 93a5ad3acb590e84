using System.Text;

namespace Scorch.Passes;

/// <summary>Text helpers the C++ header readers share.</summary>
internal static class CppSource
{
    /// <summary>
    /// Removes <c>//</c> and <c>/* */</c> comments, so a TORCH_ARG, brace or <c>class</c> inside
    /// one is never read as code. String and character literals are copied whole, so a
    /// <c>"//"</c> inside one is not taken as a comment. A block comment becomes one space, so
    /// the tokens either side of it stay apart; line breaks are kept.
    /// </summary>
    public static string StripComments(string source)
    {
        var text = new StringBuilder(source.Length);
        for (var i = 0; i < source.Length; i++)
        {
            var c = source[i];
            var next = i + 1 < source.Length ? source[i + 1] : '\0';
            if (c == '/' && next == '/')
            {
                // The line break itself stays, so line-based directives after it are unchanged.
                while (i + 1 < source.Length && source[i + 1] != '\n')
                    i++;
            }
            else if (c == '/' && next == '*')
            {
                var end = source.IndexOf("*/", i + 2, StringComparison.Ordinal);
                i = end < 0 ? source.Length : end + 1;
                text.Append(' ');
            }
            else if (c == '"' || (c == '\'' && !IsIdentifierPart(i > 0 ? source[i - 1] : ' ')))
            {
                // A quote after a digit or letter is a digit separator (1'000), not a literal.
                var start = i;
                while (++i < source.Length && source[i] != c && source[i] != '\n')
                {
                    if (source[i] == '\\')
                        i++;
                }

                text.Append(source, start, Math.Min(i + 1, source.Length) - start);
            }
            else
            {
                text.Append(c);
            }
        }

        return text.ToString();
    }

    private static bool IsIdentifierPart(char c) => char.IsLetterOrDigit(c) || c == '_';
}
