/*
 * Splits text on pairs of ** markers and fills the TextBlock with Runs: the text between a pair of
 * markers is bold, and everything else is plain.
 */
using System.Windows.Controls;
using System.Windows.Documents;

namespace WindowThis.Services.Help;

/// <summary>Renders limited **bold** markup into a TextBlock.</summary>
internal static class HelpTextFormatter
{
    public static void Apply(TextBlock target, string text)
    {
        // Clearing first makes repeated calls replace the content, not append to it; null or empty
        // text leaves the block blank.
        target.Inlines.Clear();
        if (string.IsNullOrEmpty(text))
            return;

        var index = 0;
        while (index < text.Length)
        {
            var start = text.IndexOf("**", index, StringComparison.Ordinal);
            if (start < 0)
            {
                target.Inlines.Add(new Run(text[index..]));
                break;
            }

            if (start > index)
                target.Inlines.Add(new Run(text[index..start]));

            // An opening ** with no closing pair is kept literally, asterisks included, so "a **b"
            // gives the plain Runs "a " and "**b".
            var end = text.IndexOf("**", start + 2, StringComparison.Ordinal);
            if (end < 0)
            {
                target.Inlines.Add(new Run(text[start..]));
                break;
            }

            var bold = text[(start + 2)..end];
            target.Inlines.Add(new Run(bold) { FontWeight = System.Windows.FontWeights.Bold });
            index = end + 2;
        }
    }
}
