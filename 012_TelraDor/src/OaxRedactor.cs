using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace TelraDor;

/// <summary>Reduces arbitrary text - error messages, script output, field values, AI answers -
/// to the form safe for the mirror. Three content rules are applied wherever the
/// runtime's words reach the mirror:
///   1. control characters are dropped and a value is cut to its length;
///   2. a secret-looking assignment is masked;
///   3. a server path loses its directory parts.
/// </summary>
internal static class OaxRedactor
{
    /// <summary>The longest any of the mirror's values runs. The limit is applied
    /// at exactly this length, cut or passed through unchanged.
    /// </summary>
    public const int MaxTextLength = 4000;

    /// <summary>The longest a short value runs - a message, an error, a diff line, a path, a
    /// report entry, a trigger, a table note, an id.
    /// </summary>
    public const int ShortTextLength = 400;

    // a drive or network path as a payload writes it, with its backslashes doubled.
    // ------------------------------------------------------------------------------
    private static readonly Regex WindowsPathPattern =
        new(@"[A-Za-z]:\\\\[^""\s]{1,400}|\\\\\\\\[^""\s]{1,400}",
            RegexOptions.Compiled | RegexOptions.CultureInvariant, TimeSpan.FromSeconds(1));

    // the keys that name a secret, shared by every pattern that looks for one.
    // ------------------------------------------------------------------------------
    private const string SecretKeywords =
        @"passwor[dt]|passwd|passphrase|pwd|pw|pass|client[_\- ]?secret|secret|api[_\- ]?key|" +
        @"access[_\- ]?token|auth[_\- ]?token|token|credentials?|shared[_\- ]?access[_\- ]?key|" +
        @"account[_\- ]?key|user[_\- ]?password";

    // a secret-looking key standing on its own or after an escaped line break, followed by an
    // equals, a colon or := and a value: a quoted string in any of its escaped spellings, a
    // braced or bracketed run, or a run ending at a semicolon, a quote or a line break.
    // ------------------------------------------------------------------------------------------
    private static readonly Regex SecretPattern = new(
        @"(?:(?<=\\[nrtf])|\b)(?<key>" + SecretKeywords + @")\b(?<sep>\s*(?::=|[:=])\s*)(?<value>" +
        @"\\u0022(?:(?!\\u0022).)*\\u0022|\\u0027(?:(?!\\u0027).)*\\u0027|" +
        @"\\""(?:(?!\\"").)*\\""|""[^""\r\n]*""|'[^'\r\n]*'|" +
        @"\{(?:\}\}|[^}\r\n])*\}|\[[^\]\r\n]*\]|(?:\\[^nr]|[^;""\\\r\n])+)",
        RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant, TimeSpan.FromSeconds(1));

    // a secret-looking property of a JSON payload, with its string, number or literal value.
    // ------------------------------------------------------------------------------------------
    private static readonly Regex JsonSecretPattern = new(
        "\"(?<key>" + SecretKeywords + @")""\s*:\s*" +
        @"(?:""(?:\\.|[^""\\])*""|-?\d+(?:\.\d+)?|true|false|null)",
        RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant, TimeSpan.FromSeconds(1));

    // the password of a url that carries a user and a password before its host.
    // --------------------------------------------------------------------------------
    private static readonly Regex UrlCredentialPattern = new(
        @"(?<scheme>[A-Za-z][A-Za-z0-9+.\-]{1,15}://)(?<user>[^\s:/@""]{1,80}):" +
        @"(?<secret>[^\s/@""]{1,200})@",
        RegexOptions.Compiled | RegexOptions.CultureInvariant, TimeSpan.FromSeconds(1));

    /// <summary>The markers <see cref="MaskIdentifiers"/> and <see cref="MaskSecretsInCode"/>
    /// write where a value stood - what the mirror checks a host's text for, so a reading that
    /// has taken one home is held back rather than passed.
    /// </summary>
    private static readonly string[] MaskMarkers = { "<secret>", "<path>", "<machine>", "<domain>" };

    /// <summary>Sanitizes a value the runtime supplied. A tab becomes a space, a
    /// line break is kept, and every other control character is dropped. Long values are cut
    /// <paramref name="maxLength"/> characters in, with a marker.
    /// </summary>
    public static string? Sanitize(string? text, int maxLength = MaxTextLength)
    {
        // Null stays null and empty stays empty, so a caller can tell an absent value from a blank
        // one.
        if (string.IsNullOrEmpty(text)) return text is null ? null : string.Empty;

        // One slot over maxLength leaves room for the ellipsis.
        var builder = new StringBuilder(Math.Min(text.Length, maxLength) + 1);
        // This walks UTF-16 code units, so maxLength counts code units rather than the characters
        // a reader sees.
        foreach (var character in text)
        {
            char mapped;
            // a line break is kept and a tab becomes a space; a carriage return and every other
            // control character are dropped.
            // ------------------------------------------------------------------------------------
            if (character is '\n' or '\t')
            {
                mapped = character is '\t' ? ' ' : '\n';
            }
            else if (character is '\r' || char.IsControl(character))
            {
                // A carriage return is dropped, so "\r\n" comes out as a single "\n".
                continue;
            }
            else
            {
                mapped = character;
            }

            // the value no longer fits, so the rest is left out, marked with an ellipsis.
            // -------------------------------------------------------------------------------
            if (builder.Length >= maxLength)
            {
                // The ellipsis is written only when a further kept character turns up. A value of
                // exactly maxLength kept characters, or one padded out with dropped control
                // characters, passes unchanged, while 4001 kept characters become 4000 plus the
                // ellipsis.
                builder.Append('…');
                break;
            }

            builder.Append(mapped);
        }

        // Trimming comes after the cut, so leading white space still counted towards maxLength,
        // and the result can be shorter than it.
        return builder.ToString().Trim();
    }

    /// <summary>Sanitizes a value to <paramref name="maxLength"/> and makes it a single line:
    /// where its first line runs past 40 characters the rest is cut off, otherwise its line
    /// breaks become spaces.
    /// </summary>
    public static string? Shorten(string? text, int maxLength = ShortTextLength)
    {
        var sanitized = Sanitize(text, maxLength);
        if (string.IsNullOrEmpty(sanitized)) return sanitized;

        // No line break gives -1, which falls on the joining side and leaves the text as it is.
        var newLine = sanitized.IndexOf('\n');
        // A first line of at most 40 characters is joined to the rest, so "Error\nat X" becomes
        // "Error at X". A longer first line stands alone, and everything after it is dropped,
        // ellipsis included.
        return newLine <= 40 ? sanitized.Replace('\n', ' ') : sanitized[..newLine].Trim();
    }

    /// <summary>Reduces a server or project path to its file name,
    /// or to a placeholder where it names no file.
    /// </summary>
    public static string? FileNameOnly(string? path)
    {
        // A blank path is returned untouched, not trimmed.
        if (string.IsNullOrWhiteSpace(path)) return path;
        try
        {
            // A path ending in a separator has no file name and comes back as "<path>".
            var name = Path.GetFileName(path.Trim());
            return string.IsNullOrEmpty(name) ? "<path>" : name;
        }
        catch
        {
            return "<path>";
        }
    }

    /// <summary>The first mask marker <paramref name="text"/> carries, or null where it carries
    /// none. The mirror checks a host's text for the markers
    /// <see cref="MaskIdentifiers"/> and <see cref="MaskSecretsInCode"/> write where a value
    /// stood, so a reading that has already taken one home is held back rather than passed
    /// through to wherever it was going.
    /// </summary>
    public static string? FindMaskMarker(string? text)
    {
        if (string.IsNullOrEmpty(text)) return null;
        // Markers are tried in array order, so the one returned is the first in that list, not the
        // first in the text.
        foreach (var marker in MaskMarkers)
            if (text.Contains(marker, StringComparison.Ordinal)) return marker;
        return null;
    }

    // -- reading a host's text in program code ------------------------------------------
    //
    // a string literal in BASIC or C# as a host wrote it:
    // "..." in both, with the quote doubled in BASIC and in C#'s verbatim literal. An
    // ordinary literal holds no line break, so the match cannot run past its own close and
    // out over the rest of the code.
    // ------------------------------------------------------------------------------
    private static readonly Regex VbStringLiteral = new(
        @"""(?:""""|[^""\r\n])*""",
        RegexOptions.Compiled | RegexOptions.CultureInvariant, TimeSpan.FromSeconds(1));

    /// <summary>
    /// The verbatim form is tried first at its @ and may span lines, with a doubled quote standing
    /// for one. The ordinary form steps over backslash escapes, so an escaped quote does not end
    /// it.
    /// </summary>
    private static readonly Regex CSharpStringLiteral = new(
        @"@""(?:""""|[^""])*""|""(?:\\.|[^""\\\r\n])*""",
        RegexOptions.Compiled | RegexOptions.CultureInvariant, TimeSpan.FromSeconds(1));

    /// <summary>
    /// Unlike SecretPattern there is no word boundary after the key, but the separator must follow
    /// it at once, so "passwordHint=x" matches nothing while "password=x" does.
    /// </summary>
    private static Regex LiteralSecretPattern(string valueChar) => new(
        // a secret-looking keyword with no letter, digit or underscore before it, so a keyword
        // inside a longer name is not taken for one.
        // ------------------------------------------------------------------------------------
        @"(?<![A-Za-z0-9_])(?<key>" + SecretKeywords + @")" +

            // the separator - an equals, a colon or := - and the value, made of the characters
            // the language's literal allows, ending where the first one it cannot hold stands.
            // -------------------------------------------------------------------------------
            @"(?<sep>\s*(?::=|[:=])\s*)(?<value>" + valueChar + @"+)",
        RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant,
        TimeSpan.FromSeconds(1));

    /// <summary>
    /// In BASIC an ampersand joins strings and a semicolon parts a connection string, so either one
    /// ends the value.
    /// </summary>
    private static readonly Regex VbLiteralSecretPattern = LiteralSecretPattern(@"[^;&""\r\n]");
    // in C# a backslash ends the value as well, since it starts an escape.
    // -----------------------------------------------------------------------------------------
    private static readonly Regex CSharpLiteralSecretPattern = LiteralSecretPattern(@"[^;&""\\\r\n]");

    /// <summary>Masks the value of a secret-looking key a string literal holds in program code.
    /// The literals are found by the rules of the language the
    /// code is written in, and inside each only a key (see <see cref="SecretKeywords"/>) followed
    /// by a separator and a value is masked - a key a literal names without a value following it
    /// goes out in the clear. <paramref name="maskedCount"/> tells how many values were masked.
    /// </summary>
    public static string MaskSecretsInCode(string source, bool csharp, out int maskedCount)
    {
        var masked = 0;
        // An empty source counts no masks and comes back as it is.
        if (string.IsNullOrEmpty(source)) { maskedCount = 0; return source; }

        var literal = csharp ? CSharpStringLiteral : VbStringLiteral;
        var secret = csharp ? CSharpLiteralSecretPattern : VbLiteralSecretPattern;
        // The key pattern runs only inside each literal the language pattern finds, so a key in a
        // comment or an identifier outside a literal is left alone. "Password=abc;User=x" inside
        // one literal becomes "Password=<secret>;User=x" and counts 1.
        var result = literal.Replace(source, literalMatch => secret.Replace(
            literalMatch.Value, match =>
            {
                masked++;
                // The key and the separator are kept as written, so the code still reads; only the
                // value is replaced.
                return match.Groups["key"].Value + match.Groups["sep"].Value + "<secret>";
            }));
        maskedCount = masked;
        return result;
    }

    /// <summary>Removes predictable identifiers and values from mirrored files.
    /// </summary>
    public static string? MaskIdentifiers(string? payload, bool maskPaths = true)
    {
        if (string.IsNullOrEmpty(payload)) return payload;

        var masked = payload;

        // a credential a keyword names is taken first, so a path or an account name that follows
        // it is not read out of the secret by a later pattern
        // -------------------------------------------------------------------------------
        masked = MaskSecrets(masked);

        // the machine and the file system, once the secrets are done with since a path can
        // carry a secret in it
        // ---------------------------------------------------------------------------
        if (maskPaths)
        {
            // Only doubled backslashes match, the form a JSON-escaped payload carries, and a match
            // ends at a quote or at white space.
            try { masked = WindowsPathPattern.Replace(masked, "<path>"); }
            catch (RegexMatchTimeoutException) { /* a payload too long to search keeps its paths */ }
        }

        // Machine and domain names are replaced case-insensitively wherever they occur, even
        // inside longer words. The machine goes first, so where the domain name equals the machine
        // name the domain pass finds nothing left.
        masked = ReplaceIfPresent(masked, Environment.MachineName, "<machine>");
        masked = ReplaceIfPresent(masked, Environment.UserDomainName, "<domain>");
        return masked;
    }

    /// <summary>Masks a credential in a payload: a secret-looking JSON property, a keyword
    /// followed by an equals, a colon or the <c>:=</c> of a parameter's value, and the password
    /// of a url.
    /// </summary>
    private static string MaskSecrets(string payload)
    {
        // Every masked JSON value is rewritten as the string "<secret>", even where it was a
        // number, true, false or null, so the payload stays valid JSON with the key's spelling
        // kept.
        var masked = JsonSecretPattern.Replace(payload,
            match => $"\"{match.Groups["key"].Value}\":\"<secret>\"");
        masked = SecretPattern.Replace(masked,
            match => match.Groups["key"].Value + match.Groups["sep"].Value + "<secret>");
        return UrlCredentialPattern.Replace(masked,
            match => match.Groups["scheme"].Value + match.Groups["user"].Value + ":<secret>@");
    }

    /// <summary>
    /// A blank name, or one under three characters, leaves the text as it is, so a two-letter
    /// machine name stays in the text.
    /// </summary>
    private static string ReplaceIfPresent(string text, string needle, string replacement)
        => string.IsNullOrWhiteSpace(needle) || needle.Length < 3
            ? text
            : text.Replace(needle, replacement, StringComparison.OrdinalIgnoreCase);
}
