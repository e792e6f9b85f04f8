/*
 * Exposes two tools over a concept documentation library taken from the context: one lists topics
 * with their titles, purposes, headings and jump marks, and the other returns the full text of one
 * topic. Both handlers fetch the library through RequireLibrary on every call, so a missing
 * library surfaces as an unavailable error when a tool is called, not when the provider is
 * constructed. Each piece of text that leaves the provider passes through OaxRedactor.Sanitize
 * with a limit chosen per field. The enum of allowed topic ids is built once from
 * OaxConceptTopics.All, while listing drops library topics that OaxConceptTopics.IsKnown rejects.
 */
using System.Text;
using System.Text.Json;
using TelraDor.Contracts;

namespace TelraDor.Providers;

/// <summary>
/// Serves oax.mcp.tools.adapter.concepts.v1: the concept documentation about openAnalyzerX itself. Unlike
/// the other providers this one reads documentation shipped with the application instead of the
/// project, because the topics answer questions about the application rather than about one app.
/// </summary>
public sealed class ConceptDocsToolProvider : IOaxSubToolProvider
{
    /// <summary>
    /// Used by the listing tool, which takes no arguments; additionalProperties false declares that
    /// any supplied property is invalid.
    /// </summary>
    private static readonly JsonElement EmptyObjectSchema =
        ParseSchema("""{"type":"object","properties":{},"additionalProperties":false}""");

    // A topic is a few kilobytes; this only keeps a damaged file from travelling out whole.
    private const int MaxTopicTextLength = 65536;

    /// <summary>
    /// Built once when the type is initialised, so the topic ids a caller may request stay fixed
    /// for the process lifetime, whatever the library holds.
    /// </summary>
    private static readonly JsonElement TopicSchema = ParseSchema(BuildTopicSchema());

    private readonly IOaxMcpContext _context;

    public OaxDataClass DataClass => OaxDataClass.ConceptDocs;

    public ConceptDocsToolProvider(IOaxMcpContext context)
    {
        _context = context ?? throw new ArgumentNullException(nameof(context));
    }

    private static JsonElement ParseSchema(string json)
    {
        using var document = JsonDocument.Parse(json);
        // Clone is required because the using disposes the document, and a RootElement read from a
        // disposed document can no longer be used.
        return document.RootElement.Clone();
    }

    private static string BuildTopicSchema()
    {
        // Each id is serialized on its own, so quotes and escapes stay valid JSON; two ids x and y
        // become "x","y" inside the enum array.
        var topics = string.Join(",", OaxConceptTopics.All.Select(topic => JsonSerializer.Serialize(topic)));
        var builder = new StringBuilder();
        builder.Append("{\"type\":\"object\",\"properties\":{\"topic\":{\"type\":\"string\",\"description\":");
        builder.Append(JsonSerializer.Serialize("Id of the topic to return. Use oax_list_concepts when unsure which one answers the question."));
        // Closes the description, adds the enum and makes topic required, so the schema rejects a
        // call without it.
        builder.Append(",\"enum\":[").Append(topics).Append("]}},\"required\":[\"topic\"],\"additionalProperties\":false}");
        return builder.ToString();
    }

    /// <summary>
    /// Both handlers ignore the cancellation token and finish synchronously, wrapping the result in
    /// Task.FromResult.
    /// </summary>
    public IEnumerable<OaxToolDefinition> GetTools()
    {
        yield return new OaxToolDefinition
        {
            Name = "oax_list_concepts",
            Title = "Table of contents of the concept documentation",
            Description =
                "Lists the topics of the concept documentation about openAnalyzerX itself - the project tree, " +
                "parameters, running a project, results, working inside a result table, how data travels from step " +
                "to step. Each entry says which questions it answers ('purpose') and lists the headings of its " +
                "sections ('headings'), so you can pick the topics you need instead of fetching everything. Read " +
                "both: the purpose says when to reach for a topic, the headings name what is inside it, often in " +
                "the words the program shows on screen. The headings describe the content and are not addresses - " +
                "oax_explain_concept always returns the whole topic. If a question fits two topics, read both: the " +
                "first choice is usually right, and the second one catches nearly all of the rest. Also returns " +
                "the jump marks of the best-practice topic. Call this before oax_explain_concept whenever a " +
                "question is about the application rather than about one app.",
            InputSchema = EmptyObjectSchema,
            Handler = (args, ct) => Task.FromResult<object>(ListConcepts())
        };

        yield return new OaxToolDefinition
        {
            Name = "oax_explain_concept",
            Title = "One topic of the concept documentation in full",
            Description =
                "Returns the complete text of one topic. The topics are written for exactly this purpose: prefer " +
                "them over inferring how the application behaves. Each one describes what a user sees, what the " +
                "program does with it and how a wrong result shows itself. Use oax_list_concepts to decide which " +
                "topic to ask for.",
            InputSchema = TopicSchema,
            Handler = (args, ct) => Task.FromResult<object>(ExplainConcept(args))
        };
    }

    private object ListConcepts()
    {
        var library = RequireLibrary();

        // The count reported below is taken from this filtered list, not from library.Topics, so
        // it matches the entries actually returned.
        var entries = library.Topics
            .Where(topic => OaxConceptTopics.IsKnown(topic.Topic))
            .Select(topic => new OaxConceptEntryContract(
                topic.Topic,
                OaxRedactor.Sanitize(topic.Title, 300),
                OaxRedactor.Sanitize(topic.Purpose, 2000),
                topic.Headings.Select(heading => OaxRedactor.Sanitize(heading, 300)).ToList()))
            .ToList();

        // Unlike topics, marks are not filtered by IsKnown; only their text is sanitized.
        var marks = library.Marks
            .Select(mark => new OaxConceptMarkContract(
                OaxRedactor.Sanitize(mark.Mark, 100),
                OaxRedactor.Sanitize(mark.Topic, 500)))
            .ToList();

        return new OaxConceptListContract(
            library.Language,
            library.AppliesTo,
            OaxRedactor.Sanitize(library.About, 2000),
            entries.Count,
            entries,
            marks);
    }

    private object ExplainConcept(OaxToolArguments args)
    {
        // A null or empty result from GetEnumValue is treated as a missing argument.
        var topic = args.GetEnumValue("topic", OaxConceptTopics.All);
        if (string.IsNullOrEmpty(topic))
        {
            throw new OaxArgumentException("Argument 'topic' is required.");
        }

        var library = RequireLibrary();
        var text = library.TryGetText(topic);
        // Whitespace-only text counts as absent, so the caller gets an unavailable error with a
        // hint instead of an empty topic.
        if (string.IsNullOrWhiteSpace(text))
        {
            throw new OaxUnavailableException(
                $"The topic '{topic}' is not installed on this instance.",
                "Call oax_list_concepts for the topics this instance actually has.");
        }

        // An empty title is allowed: a topic without a declared title is still a topic, and its text
        // carries its own title line.
        var declared = library.Topics.FirstOrDefault(entry => string.Equals(entry.Topic, topic, StringComparison.Ordinal));
        // Ids are matched ordinally, so case must agree exactly; when no entry matches, declared
        // is null and a null title is passed to Sanitize.
        return new OaxConceptContract(
            topic,
            OaxRedactor.Sanitize(declared?.Title, 300),
            library.Language,
            library.AppliesTo,
            OaxRedactor.Sanitize(text, MaxTopicTextLength));
    }

    private OaxConceptLibrary RequireLibrary()
    {
        // A null library becomes an unavailable error whose second message tells the model to
        // answer from the other tools and not infer how the application behaves.
        return _context.GetConceptLibrary()
            ?? throw new OaxUnavailableException(
                "The concept documentation is not installed on this instance.",
                "Answer from the other tools, and say that the documentation about the application itself " +
                "is not available here rather than inferring how it behaves.");
    }
}
