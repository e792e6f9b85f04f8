namespace ApplicationLogic.Helper;

/// <summary>
/// DeepL API parameter: formality level (language-specific, e.g. DE/FR).
/// </summary>
public enum DeepLFormality
{
    /// <summary>
    /// Names are spelled like DeepL parameter values, so renaming a member changes the text that
    /// ToString() returns for it.
    /// </summary>
    use_default,
    more,
    less,
    prefer_more,
    prefer_less
}

/// <summary>
/// DeepL API parameter: newline and punctuation-based splitting (<c>split_sentences</c>).
/// </summary>
public enum DeepLSplitSentences
{
    no_splitting,
    split_punctuation_newlines,
    split_punctuation_only
}

/// <summary>
/// DeepL API parameter: tag handling for embedded markup.
/// </summary>
public enum DeepLTagHandling
{
    none,
    html,
    xml
}

/// <summary>
/// DeepL API parameter: model selection (may be restricted per API plan).
/// </summary>
public enum DeepLModelType
{
    none,
    quality_optimized,
    prefer_quality_optimized,
    latency_optimized
}
