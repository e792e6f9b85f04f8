/*
 * Validates a tool call that rewrites the target name, type and format of rows in an existing
 * import mapping, collecting every problem as a one-line complaint instead of stopping at the
 * first. Run checks the app, the parameter signature, the release levels and the stored mapping in
 * that order, and returns early when any of them is unusable. It then checks each incoming row
 * against the stored row at the position the row names. Rows that pass land in Accepted with their
 * old and new values, and the counts and fingerprint stay on the instance for the caller.
 * Complaints and accepted rows build up across calls to Run and are never cleared.
 */
using ApplicationLogic.Apps;
using ApplicationLogic.Assignments;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.ColumnMappingSettings;
using ApplicationLogic.DataObjects.ColumnMappingSettings.ImportMappings;
using ApplicationLogic.ParameterSignatures;
using ApplicationLogic.Tree;

namespace TelraDor.Providers;

// Checks a call that changes the rows of an import mapping. Rows are only
// ALTERED - target name, type and format, the three things the call sends.
// A call addresses rows that already exist by their position; it cannot add
// a row.
internal sealed class ImportMappingCheck
{
    internal const int MaxColumns = 1000;
    private const int MaxNameLength = 200;
    internal const int MaxFormatLength = 100;

    /// <summary>
    /// Complain keeps at most this many messages; any further ones are only counted in
    /// SuppressedComplaints.
    /// </summary>
    private const int MaxReportedComplaints = 40;

    // No internal identifiers: a call names columns and types, not ids.
    internal static readonly string[] ColumnFields =
    [
        "position", "importTargetName", "importTargetType", "importFormat",
    ];

    // The names of the target types, spelled as oax_get_project_node reports them.
    internal static readonly string[] TargetTypes = Enum.GetNames<DataType>();

    private readonly List<string> _complaints = [];
    private int _suppressed;

    public IReadOnlyList<string> Complaints => _complaints;
    public int SuppressedComplaints => _suppressed;

    /// <summary>
    /// Set by FindParameter only once the parameter is confirmed as a visible, non-confidential
    /// import mapping, which is why Run can dereference it with ! afterwards.
    /// </summary>
    public ColumnMappingParameterSignature? Signature { get; private set; }
    /// <summary>
    /// The column mapping object that ResolveExisting found; it stays null when no value assignment
    /// holds one.
    /// </summary>
    public ColumnMappingDataObject? Mapping { get; private set; }
    /// <summary>
    /// One entry per row that passed every check in CheckColumn, in the order the call sent them.
    /// </summary>
    public List<OaxCheckedImportColumn> Accepted { get; } = [];
    public int ExistingCount { get; private set; }
    /// <summary>
    /// Built from the stored rows before any incoming row is checked, so it describes the mapping
    /// the call was judged against.
    /// </summary>
    public string ExistingFingerprint { get; private set; }

    /// <summary>
    /// Stored rows whose position the call did not address; rows that were addressed but then
    /// rejected still count as addressed.
    /// </summary>
    public int RowsRemoved { get; private set; }
    /// <summary>
    /// Holds the signature's minimum only when the call sent fewer rows than that; it is not raised
    /// as a complaint.
    /// </summary>
    public int? BelowMinColumns { get; private set; }

    public void Run(OaxProjectAccess access, AppNodeHandler? subject, string parameterName,
        IReadOnlyList<OaxToolArguments> columns)
    {
        // A null subject and a subject without an app both end here.
        var app = subject?.App;
        if (app is null)
        {
            Complain("This node has no app, so it has no parameters to set an import mapping on.");
            return;
        }

        // Each step records its own complaint and sets state the next step reads: Signature before
        // ResolveExisting, and the existing rows before the loop.
        if (!FindParameter(app, parameterName)) return;
        if (!ReleasesAllow(access)) return;

        var existing = ResolveExisting(parameterName);
        if (existing is null) return;
        ExistingCount = existing.Count;
        // One segment per stored row, joined by '|'; for rows A at source 0 named Alpha and B at
        // source 1 named Beta this gives "A:0:Alpha|B:1:Beta". A row without import settings
        // contributes empty fields, for example "C::".
        ExistingFingerprint = string.Join("|", existing.Select(settings =>
            $"{settings.ColumnName}:{settings.ImportMappingSettings?.SourceColumnPosition}:"
            + $"{settings.ImportMappingSettings?.DestColumnName}"));

        // An empty list is refused outright rather than treated as removing every row.
        if (columns.Count == 0)
        {
            Complain("This call carries no rows in 'columns' - the field is empty or absent. An import "
                + "mapping is not emptied here: this tool says what the mapping should be, and 'nothing' "
                + "would be a different operation with a different consequence for the step, which would "
                + "then import its source unchanged. Send the rows the mapping is to hold, or ask the user "
                + "to remove the mapping in the column configuration of this step.");
            return;
        }

        // Too many rows is a complaint but not a stop: the rows are still checked, so the caller
        // gets every problem at once.
        if (columns.Count > Signature!.MaxColumns)
            Complain($"'{parameterName}' takes at most {Signature.MaxColumns} "
                + $"{(Signature.MaxColumns == 1 ? "column" : "columns")}, and this call carries "
                + $"{columns.Count}.");

        // The position set spans all rows, rejected ones included; the name and source maps hold
        // only rows that passed, each mapped to its index in columns.
        var seenPositions = new HashSet<int>();
        var seenNames = new Dictionary<string, int>(StringComparer.Ordinal);
        var seenSourcePositions = new Dictionary<int, int>();

        int index = 0;
        foreach (var column in columns)
        {
            var where = $"columns[{index}]";
            // The index is captured before the increment so that messages name the row as
            // columns[0], columns[1] and so on.
            var current = index;
            index++;
            // An argument error from reading one row becomes that row's complaint, and the loop
            // carries on with the next row.
            try
            {
                CheckColumn(where, current, column, existing, seenPositions, seenNames,
                    seenSourcePositions);
            }
            catch (OaxArgumentException ex)
            {
                Complain(ex.Message);
            }
        }

        // With 5 stored rows and a call addressing positions 0, 2 and 4, this gives 2. Math.Max
        // keeps it from going negative.
        RowsRemoved = Math.Max(0, ExistingCount - seenPositions.Count);
        // The total of sent rows is compared here, rejected rows included.
        if (columns.Count < Signature.MinColumns)
            BelowMinColumns = Signature.MinColumns;
    }

    private bool FindParameter(BaseApp app, string parameterName)
    {
        var parameter = ParameterAssignmentCheck.FindSignature(app, parameterName);
        if (parameter is null)
        {
            Complain($"'{parameterName}' is not a parameter of this node. Read the parameter names from "
                + "oax_get_project_node; they are case sensitive matches of what it reports.");
            return false;
        }
        // The runtime type must match exactly, so a subclass of ColumnMappingParameterSignature is
        // refused too.
        if (parameter.GetType() != typeof(ColumnMappingParameterSignature))
        {
            Complain($"'{parameterName}' is not a column mapping; it holds "
                + $"{ParameterAssignmentCheck.TypeNameOf(parameter)}. Set that kind of parameter with "
                + "oax_set_parameters.");
            return false;
        }

        var mapping = (ColumnMappingParameterSignature)parameter;
        if (!mapping.IsImportMapping || mapping.CanFilter || mapping.CanSort || mapping.CanAggregate)
        {
            // A filter outranks sorting, and sorting outranks aggregation. A signature that can
            // both sort and aggregate is reported as sorting; one with no such flag that is still
            // not an import mapping is reported as a plain selection.
            var what = mapping.CanFilter ? "a filter" : mapping.CanSort ? "sorting"
                : mapping.CanAggregate ? "aggregation" : "a plain column selection";
            Complain(mapping.CanFilter
                ? $"'{parameterName}' is not an import mapping: it is {what}. Set its conditions with "
                    + "oax_set_filter, or single ones with oax_set_filter_conditions. oax_get_project_node "
                    + "reports which mode a parameter is in, in its 'mode' field."
                : $"'{parameterName}' is not an import mapping: it is {what}. Set its columns - and "
                    + "their sort direction or aggregate function - with oax_set_column_mapping. Only an "
                    + "import mapping converts columns on the way in, and that is the only mode this tool "
                    + "writes. oax_get_project_node reports which mode a parameter is in, in its 'mode' "
                    + "field.");
            return false;
        }
        // Confidential and hidden parameters are refused even when they are valid import mappings.
        if (parameter.IsSensible)
        {
            Complain($"'{parameterName}' is marked confidential. Its content is not read out here and not "
                + "written here either - the user sets it in the application.");
            return false;
        }
        if (parameter.IsHidden)
        {
            Complain($"'{parameterName}' is hidden: the app fills it itself, and the dialog does not show it. "
                + "Setting it from outside would overwrite what the app computed.");
            return false;
        }

        Signature = mapping;
        return true;
    }

    private bool ReleasesAllow(OaxProjectAccess access)
    {
        // A null access is treated like no releases at all, and both flags must be present
        // together.
        var levels = access?.Levels ?? OaxReleaseLevel.None;
        var values = (levels & OaxReleaseLevel.ParameterValues) == OaxReleaseLevel.ParameterValues;
        var names = (levels & OaxReleaseLevel.ColumnNames) == OaxReleaseLevel.ColumnNames;
        if (values && names) return true;

        Complain("An import mapping cannot be checked with the releases in force: it names the columns a "
            + "step imports and replaces the rows that are there, so it needs both the parameter values and "
            + "the column names to be released. Ask the user to release them for this session, or describe "
            + "the change to them and let them make it in the parameter dialog.");
        return false;
    }

    // The mapping the call replaces: the first value assignment of the
    // parameter that holds a column mapping object.
    private List<ColumnMappingSettings>? ResolveExisting(string parameterName)
    {
        // Assignments that are not ValueAssignment, or whose data object is not a column mapping,
        // are skipped; a null Assignments list yields null.
        Mapping = Signature!.Assignments?.OfType<ValueAssignment>()
            .Select(assignment => assignment.DataObject as ColumnMappingDataObject)
            .FirstOrDefault(candidate => candidate is not null);

        if (Mapping is null)
        {
            Complain($"'{parameterName}' has no column mapping yet, so there is nothing to change. This tool "
                + "alters rows that exist; it does not create a mapping. The user creates one by opening "
                + "the column configuration of this step and picking columns from the preview of their "
                + "source - and that preview is what no tool here can produce.");
            return null;
        }

        // Every lane's rows, in order: the positions a call addresses count
        // across lanes.
        var existing = new List<ColumnMappingSettings>();
        // Lanes are flattened in order, skipping null lanes and null rows. With lanes of 2 and 3
        // rows, the second lane's first row is position 2.
        foreach (var lane in Mapping.ColumnLanes ?? [])
            foreach (var settings in lane ?? [])
                if (settings is not null) existing.Add(settings);

        if (existing.Count == 0)
        {
            Complain($"The mapping of '{parameterName}' is empty, so there is no row to change. An empty "
                + "import mapping is a working state - the step then imports the source as it stands - and "
                + "filling it needs the preview of the source file, which only the parameter dialog can "
                + "produce. Ask the user to pick the columns there.");
            return null;
        }

        return existing;
    }

    private void CheckColumn(string where, int row, OaxToolArguments fields,
        List<ColumnMappingSettings> existing, HashSet<int> seenPositions,
        Dictionary<string, int> seenNames, Dictionary<int, int> seenSourcePositions)
    {
        // A negative result is taken to mean the field was not sent.
        var position = fields.GetInt("position", -1, 0, 1000 - 1);
        if (position < 0)
        {
            Complain($"{where} carries no 'position'. Every row of this call addresses a row that is "
                + "already there, by the 'position' oax_get_project_node reported for it - there is no way "
                + "to add a row here.");
            return;
        }
        // Positions index the flattened list built by ResolveExisting, so valid values run from 0
        // to ExistingCount - 1.
        if (position >= existing.Count)
        {
            Complain($"{where} addresses position {position}, and the mapping has {existing.Count} "
                + $"row(s) (0 to {existing.Count - 1}). A row that is not there cannot be added: the source "
                + "columns of an import exist only in the preview the parameter dialog builds when the "
                + "user opens the column configuration, and no tool here can produce it. Read the mapping "
                + "again with oax_get_project_node - the positions are those of that reading and of no "
                + "other.");
            return;
        }
        // The position is recorded before any later check, so a row rejected further down still
        // blocks a second row with the same position and counts as addressed.
        if (!seenPositions.Add(position))
        {
            Complain($"{where} addresses position {position} a second time. Each row is named once: "
                + "the set is the state the mapping is to be in, so a row that appears twice would have to "
                + "become two different things.");
            return;
        }

        var stored = existing[position];
        var import = stored.ImportMappingSettings;
        // Without import settings there is neither a stored name, type and format to fall back on
        // nor a source column to check.
        if (import is null)
        {
            Complain($"{where} addresses position {position}, and that row carries no import settings at "
                + "all - it names a column but no target name, type or format. That is a defect in the "
                + "stored mapping rather than something this call did, and it cannot be written forward. Ask "
                + "the user to open the column configuration of this step and set the row up, or to remove "
                + "it there.");
            return;
        }

        // The name the row would carry, for the uniqueness check and for the
        // message: what the call sent, or what is stored where it sent none.
        var targetName = fields.GetString("importTargetName", MaxNameLength, required: false);
        var effectiveName = fields.Has("importTargetName") ? targetName : import.DestColumnName?.Trim();
        // A sent name that is empty or whitespace is refused; it never falls back to the stored
        // name.
        if (string.IsNullOrWhiteSpace(effectiveName))
        {
            Complain(fields.Has("importTargetName")
                ? $"{where} sends an empty target column name. Every imported column needs one - it is the "
                    + "name the column carries in the result of this step, and every step below addresses "
                    + "it by that name. Leave the field out to keep the stored name."
                : $"{where} sends no target column name, and the row it addresses (position {position}) has "
                + "none stored either. That is a defect in the mapping rather than something this call did. "
                + "Send 'importTargetName' to give the column a name, or ask the user to sort the row out "
                + "in the column configuration of this step.");
            return;
        }
        // Names are compared ordinally, so 'Amount' and 'amount' do not collide. Only rows
        // accepted earlier in this call are compared, not stored rows the call leaves out.
        if (seenNames.TryGetValue(effectiveName, out var colliding))
        {
            Complain($"{where} names the target column '{effectiveName}', and columns[{colliding}] already "
                + "does. Two rows with the same target name would give the step two identically named "
                + "result columns, and nothing below it could tell them apart.");
            return;
        }

        var type = import.DestinationType;
        if (fields.Has("importTargetType"))
        {
            var text = fields.GetString("importTargetType", MaxNameLength, required: false);
            // The match must be exact in spelling and case, so the case-sensitive Enum.Parse below
            // cannot fail on a name that got past it.
            if (!TargetTypes.Contains(text, StringComparer.Ordinal))
            {
                Complain($"{where} names the target type '{text}', which is not one this instance converts to. "
                    + $"The seven are: {string.Join(", ", TargetTypes)} - spelled exactly like that, as "
                    + "oax_get_project_node reports them.");
                return;
            }
            type = Enum.Parse<DataType>(text!, ignoreCase: false);
        }

        // A sent format replaces the stored one even when it is an empty string; that is how a bad
        // stored number format gets cleared.
        var format = fields.Has("importFormat")
            ? fields.GetString("importFormat", MaxFormatLength, required: false)
            : import.DataFormat;

        // The format is judged against the resulting type, so changing only the type can make a
        // stored format unfit.
        var complaint = FormatComplaint(where, type, format, import,
            sentType: fields.Has("importTargetType"), sentFormat: fields.Has("importFormat"));
        if (complaint is not null)
        {
            Complain(complaint);
            return;
        }

        // The source position is never sent, so a clash here comes only from two stored rows, each
        // addressed by the call.
        if (seenSourcePositions.TryGetValue(import.SourceColumnPosition, out var sameSource))
        {
            Complain($"{where} and columns[{sameSource}] both read source column "
                + $"{import.SourceColumnPosition} of the file. Two rows on one source column cannot be "
                + "imported - the values and the columns would end up offset against each other. This comes "
                + "from the stored mapping, not from this call: ask the user to sort the row out in the "
                + "column configuration of this step.");
            return;
        }

        // Names and sources are recorded only for accepted rows, so a rejected row does not cause
        // follow-on clashes for later rows.
        seenNames[effectiveName] = row;
        seenSourcePositions[import.SourceColumnPosition] = row;

        // Keeps the stored row object alongside both the new and the previous name, type and
        // format.
        Accepted.Add(new OaxCheckedImportColumn
        {
            Position = position,
            Stored = stored,
            Column = stored.ColumnName,
            SourceColumnPosition = import.SourceColumnPosition,
            TargetName = effectiveName!,
            TargetType = type,
            DataFormat = format,
            PreviousName = import.DestColumnName?.Trim(),
            PreviousType = import.DestinationType,
            PreviousFormat = import.DataFormat,
        });
    }

    private static string? FormatComplaint(string where, DataType targetType, string? format,
        ImportMappingSettings import, bool sentType, bool sentFormat)
    {
        // Only a number type with a format that is not empty and not two characters, or a time
        // type with no format, gets past this line.
        if (FormatFits(targetType, format)) return null;

        // Whether the stored row is already in a state its own type does not
        // accept - then this call did not cause it.
        var storedUnfit = !FormatFits(import.DestinationType, import.DataFormat);

        // The carried-over note is added only when the call sent no format and a non-empty stored
        // one was kept.
        var stored = sentFormat || string.IsNullOrEmpty(import.DataFormat) ? string.Empty
            : $"This call sent no 'importFormat', so the stored one is carried over: "
                + $"'{import.DataFormat}'. Send 'importFormat' along - an empty string is allowed where "
                + "the type allows it - and say which format is to apply; the server does not clear one "
                + "on its own, because which format holds is a statement of yours. ";
        var typeSentence = sentType
            ? $"target type {targetType}"
            : $"target type {targetType}, which this call keeps";

        switch (targetType)
        {
            case DataType.WholeNumber or DataType.RealNumber:
                // The format cannot be null here, because FormatFits accepts null for number
                // types. For example '.' gives a length of 1 and is refused, while '.,' and ''
                // both pass.
                return $"{where} would leave a {format!.Length} character format ('{format}') on a "
                    + $"{typeSentence}. A number format is exactly two characters - the thousands "
                    + "separator and the decimal separator, in that order, e.g. '.,' for 1.234,56 - or "
                    + "empty, which means the culture of the instance decides at run time. "
                    + (storedUnfit
                        ? "The stored row ALREADY carries that format, so this call did not cause it - and it "
                            + "cannot be put right in the interface: with a number format of the wrong length "
                            + "the column configuration of this step does not open any more, which leaves this "
                            + "tool as the only way back. Send 'importFormat' with two characters, or an empty "
                            + "string, and the row is repaired in the same call."
                        : stored + "This is refused rather than corrected because the state it would produce "
                            + "is not recoverable: a one character format imports without a word, the parameter "
                            + "shows a green tick, and the column configuration never opens again - the only way "
                            + "out would be to discard the whole mapping.");

            case DataType.Time:
                // For time the only failing case is a null or empty format, so the message speaks
                // of an empty format rather than quoting it.
                return where + " would leave an empty format on a " + typeSentence + ". A time column is the "
                    + "one type that has no tolerant state: it is parsed with the pattern alone, and without "
                    + "one the import fails on the first record with an error that names neither the column "
                    + "nor the reason. Send a pattern, e.g. 'HH:mm:ss'. " + (storedUnfit
                        ? "The stored row is already in that state, so this call did not cause it. Unlike a "
                            + "bad number format this one is also reachable in the interface - the dialog "
                            + "fills an empty pattern in from the culture the next time it is opened and "
                            + "confirmed - but sending 'importFormat' settles it now, and says which pattern "
                            + "rather than leaving it to the machine the user is sitting at."
                        : stored);

            default:
                throw new OaxUnavailableException(
                    $"A format cannot be judged for target type {targetType} on this instance.",
                    "Ask the user to set the column configuration of this step in the parameter dialog.");
        }
    }

    // A number format is empty or two characters (thousands and decimal
    // separator); a time column needs a pattern. Every other type takes any
    // format.
    private static bool FormatFits(DataType type, string? format) => type switch
    {
        DataType.WholeNumber or DataType.RealNumber
            => string.IsNullOrEmpty(format) || format.Length == 2,

        DataType.Time => !string.IsNullOrEmpty(format),

        _ => true,
    };

    /// <summary>
    /// Messages beyond the cap are only counted. Line breaks become spaces so each complaint stays
    /// on one line, and a null message is stored as an empty string.
    /// </summary>
    private void Complain(string? what)
    {
        if (_complaints.Count >= MaxReportedComplaints)
        {
            _suppressed++;
            return;
        }
        _complaints.Add(what?.Replace('\r', ' ').Replace('\n', ' ') ?? string.Empty);
    }
}
