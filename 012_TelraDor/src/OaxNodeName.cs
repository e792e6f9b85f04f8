using System;
using System.Globalization;
using System.Text;

namespace TelraDor;

/// <summary>What the service makes of a name handed to it, and a shape it could not work with at all.</summary>
internal static class OaxNodeName
{
    /// <summary>The longest a node name may be.</summary>
    internal const int MaxLength = 200;

    /// <summary>The longest a good name runs.</summary>
    internal const int RecommendedLength = 70;

    /// <summary>The characters a name cannot carry because the question it is asked in - and so
    /// the question the user is asked - puts it in quotation marks.</summary>
    private const string QuoteCharacters = "\"“”„‟«»";

    /// <summary>What the complaint about a name made of nothing the eye can work with says.
    /// One wording, so every place that turns such a name away says the same words.</summary>
    internal const string NothingVisibleComplaint =
        "nothing is left of this name once the characters that cannot be seen are removed. "
        + "Send a name made of visible characters.";

    /// <summary>Cleans a name coming in.</summary>
    public static OaxCleanedName Clean(string incoming)
    {
        // an absent name is nothing to clean, and what to say about it is the caller's place to say.
        // ---------------------------------------------------------------------------------------
        if (string.IsNullOrEmpty(incoming))
            return new OaxCleanedName(incoming, Changed: false, Complaint: null);

        // The capacity is the incoming length, which the cleaned name never exceeds: each kept
        // rune is copied once, and each run of white space becomes at most one space.
        var cleaned = new StringBuilder(incoming.Length);
        var pendingSpace = false;
        foreach (var rune in incoming.EnumerateRunes())
        {
            // a line break or a tab is the space it reads as, wherever in the name it turns up.
            // -----------------------------------------------------------------------------------
            if (Rune.IsWhiteSpace(rune))
            {
                // White space before the first kept character sets nothing, so leading space is
                // dropped. A run of it only sets the same flag again, so "a \t\n b" comes out as
                // "a b".
                pendingSpace = cleaned.Length > 0;
                continue;
            }

            // a quotation mark cannot be kept, and to turn it away is nothing against what the
            // user keeps: an apostrophe, a hyphen, a dash and the rest are all allowed.
            // ---------------------------------------------------------------------------------
            if (rune.IsBmp && QuoteCharacters.IndexOf((char)rune.Value) >= 0)
                return new OaxCleanedName(null, Changed: false,
                    "a node name cannot contain the quotation mark " + rune +
                    ". The question the user is asked puts the name in quotation marks, so a name " +
                    "carrying its own leaves them unable to see where it ends. Send the name without " +
                    "them - an apostrophe is fine.");

            // nothing the eye can work with is taken in - a control, a format character, a
            // separator or anything else that cannot be seen.
            // --------------------------------------------------------------------------------
            if (!IsVisible(rune))
                continue;

            // the visible characters the user keeps, in the order they sent them, with a single
            // space where white space stood between them.
            // -------------------------------------------------------------------------------
            if (pendingSpace)
            {
                // The space is written only once a visible character follows it, so trailing white
                // space never reaches the result, and white space around characters that are cut
                // still folds to one space.
                cleaned.Append(' ');
                pendingSpace = false;
            }

            cleaned.Append(rune);
        }

        // Length counts UTF-16 code units, so a character outside the Basic Multilingual Plane
        // counts twice against MaxLength: 101 such emoji make 202 and are refused.
        var result = cleaned.ToString();

        // a name made of nothing the eye can work with is not a name at all, so it is turned away.
        // ---------------------------------------------------------------------------------------
        if (result.Length is 0)
            return new OaxCleanedName(null, Changed: false, NothingVisibleComplaint);

        // the longest a node name may be. An explanation sent as the name is refused here, along
        // with the reason and the way round it.
        // -------------------------------------------------------------------------------------
        if (result.Length > MaxLength)
            return new OaxCleanedName(null, Changed: false,
                $"a node name must not be longer than {MaxLength} characters, and this one is {result.Length}. " +
                "A name that long is an explanation rather than a label; put the explanation in the chat " +
                "and give the node a short name.");

        // Changed is true whenever anything was cut or any white space was folded: "a\tb" becomes
        // "a b", and a name that only loses surrounding spaces counts as changed too.
        return new OaxCleanedName(result, Changed: !string.Equals(result, incoming, StringComparison.Ordinal), null);
    }

    /// <summary>Decides whether a character is one a person sees. Letters, marks, digits,
    /// punctuation and symbols are all kept; everything else is cut.</summary>
    private static bool IsVisible(Rune rune)
    {
        // Control, format, surrogate, private-use, unassigned and separator characters fall to the
        // default and are cut. White space never reaches here, because the loop deals with it
        // first.
        return Rune.GetUnicodeCategory(rune) switch
        {
            UnicodeCategory.UppercaseLetter or UnicodeCategory.LowercaseLetter or
            UnicodeCategory.TitlecaseLetter or UnicodeCategory.ModifierLetter or
            UnicodeCategory.OtherLetter => true,
            UnicodeCategory.NonSpacingMark or UnicodeCategory.SpacingCombiningMark or
            UnicodeCategory.EnclosingMark => true,
            UnicodeCategory.DecimalDigitNumber or UnicodeCategory.LetterNumber or
            UnicodeCategory.OtherNumber => true,
            UnicodeCategory.ConnectorPunctuation or UnicodeCategory.DashPunctuation or
            UnicodeCategory.OpenPunctuation or UnicodeCategory.ClosePunctuation or
            UnicodeCategory.InitialQuotePunctuation or UnicodeCategory.FinalQuotePunctuation or
            UnicodeCategory.OtherPunctuation => true,
            UnicodeCategory.MathSymbol or UnicodeCategory.CurrencySymbol or
            UnicodeCategory.ModifierSymbol or UnicodeCategory.OtherSymbol => true,
            _ => false
        };
    }
}
