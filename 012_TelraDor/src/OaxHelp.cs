namespace TelraDor {

  // ---------------------------------------------------------------------------
  //     Formula column triplet (name + data type).
  //     initial-formula-grid-view-row.columns and result-columns hold these.
  // ---------------------------------------------------------------------------
  public readonly record struct OaxFormulaColumn(
    string Name,
    string DataType
  );

  // ---------------------------------------------------------------------------
  //     Column-mapping binding — surfaced by oax_families so agents see the
  //     ACCEPTED shape before composing a mapping array: which columns each
  //     lane produces/expects, with what types.
  //
  //     Shapes:
  //       Drop-down           { id, name, entryId, dataType, noOutputColumn, outputColumn }
  //       Check-box           { id, name, entryId, dataType }
  //       Natural word        { id, name, entryId, dataType, type, showOnEditor }
  //       SimpleColumn lane   { lane, position, column: { columnName, columnDataType } } (+aggregate,sort,filterCriteria,filterValue)
  //       ImportColumn lane   { lane, position, name, type, sourceColumnPosition, sourcePath }
  //
  //     CanFilter/CanAggregate/CanSort mean STRUCTURAL capability support — not
  //     per-node enablement.
  // ---------------------------------------------------------------------------
  public sealed record OaxColumnMapping(
    string Mode,             // "Simple" | "Import" | "Formula"
    bool CanFilter,
    bool CanAggregate,
    bool CanSort,
    bool IsImportMapping,    // columns use sourceColumnPosition (like-to-like import mapping)
    int MinColumns,
    int MaxColumns,
    string AllowedColumnType, // "Text" | "Number" | null
    int ColumnCount,
    System.Collections.Generic.IReadOnlyList<OaxMappedColumn> Columns,
    string? ColumnsOmittedReason // e.g. join node without a target node — columns not exposed here
  );

  /// <summary>
  /// One record serves the Simple, Import and Formula shapes, so fields that belong to only some
  /// shapes are nullable. Position and ColumnMissing are the only members that always carry a
  /// value.
  /// </summary>
  public sealed record OaxMappedColumn(
    int? Lane,                  // 1 = left/first input, 2 = right (for Join)
    int Position,               // output position
    string? Column,             // source/target column name (echo for round-trip)
    string? ColumnDisplayName,  // display name of the column
    string? ColumnDataType,     // Text | Number | DateTimeValue | Logical
    bool ColumnMissing,         // referenced column absent in producer's table
    // Row repeater filter/aggregate/sort — echo on compose+read round-trip
    string? FilterCriteria,
    string? FilterValue,
    string? FilterValueTreatment, // PlainValue | AbstractValue | TableValue
    string? FilterValueFromNodeLocalId,
    string? FilterOptions,
    string? Aggregate,            // Undefined | Count | Sum | Average | Min | Max | Concatenate
    string? Sort,                 // Undefined | Ascending | Descending
    // ImportColumn-only (null for SimpleColumn/FormulaColumn)
    int? ImportSourcePosition,
    string? ImportTargetName,
    string? ImportTargetType,
    string? ImportFormat
  );

  // ---------------------------------------------------------------------------
  //     Consent state of the running instance (oax_instance_info). When oax_*
  //     answer "no project is open", Hint tells the agent which specific
  //     consent to request.
  // ---------------------------------------------------------------------------
  public sealed class OaxConsentState {
    /// <summary>
    /// Required, so every instance must set State, while Hint may stay null when no specific
    /// consent needs requesting.
    /// </summary>
    public required string State { get; init; }
    public string? Hint { get; init; }

    public const string EmptyUnnamedProject = "emptyUnnamedProject";
    public const string EmptyNamedProject = "emptyNamedProject";

    /// <summary>
    /// Ordinal comparison is case-sensitive, so "Released" counts as not released, and a null State
    /// also yields false.
    /// </summary>
    public bool IsReleased
      => string.Equals( State, "released", System.StringComparison.Ordinal );

    /// <summary>
    /// The constant pattern matches exactly and case-sensitively; a null or unknown State matches
    /// neither value and gives false.
    /// </summary>
    public bool IsEmptyProject => State
      is EmptyUnnamedProject or EmptyNamedProject;
  }

  // ---------------------------------------------------------------------------
  //                   oax_instance_info result
  // ---------------------------------------------------------------------------
  public sealed class OaxInstanceInfo {
    public string? Application { get; init; }
    public string? InstanceId { get; init; }
    public string? Version { get; init; }
    //  Current mode of the instance, e.g. "edit" | "run" | "select".
    public string? Mode { get; init; }
    public string? Language { get; init; }
    public string? ProjectTitle { get; init; }
    /// <summary>
    /// A non-nullable int reads 0 when unset, so an unknown count cannot be told apart from an
    /// instance with no apps.
    /// </summary>
    public int AppCount { get; init; }
    //  Whether the project structure can be read right now, with a hint
    //  explaining why not.
    public string? StructureAccess { get; init; }
    public string? StructureHint { get; init; }
  }

  // ---------------------------------------------------------------------------
  //     oax_run_signs result — low-level liveness signals for agents.
  //     Fields are omitted from the JSON when null — that means not available,
  //     never false/0.
  // ---------------------------------------------------------------------------
  public sealed class OaxRunSigns {
    /// <summary>
    /// These are nullable so a missing reading stays distinct from zero idle time.
    /// </summary>
    public long? UiIdleMs { get; init; }
    public long? RunIdleMs { get; init; }
    /// <summary>
    /// Not nullable, so this is always present in the JSON, and false means not executing rather
    /// than unknown.
    /// </summary>
    public bool IsExecuting { get; init; }
    /// <summary>
    /// Same as int?; null means the remaining count is not available, not that no steps remain.
    /// </summary>
    public System.Nullable<int> StepsRemaining { get; init; }
    //  The node currently stepping.
    public TelraDor.Contracts.OaxNodeId? CurrentStepId { get; init; }
    public string? CurrentStepName { get; init; }
    //  How long the current step has been running so far.
    public long? CurrentStepRunningMs { get; init; }
  }

  // ---------------------------------------------------------------------------
  //     oax_get_app_documentation / oax_get_app_overview result —
  //     the App's "about what this App does" text.
  // ---------------------------------------------------------------------------
  public sealed class OaxAppDocumentation {
    public string? Text { get; init; }
    public string? Version { get; init; }
    //  true when Version matches the docVersion of the loaded documentation.
    public bool VersionMatches { get; init; }
  }
}
