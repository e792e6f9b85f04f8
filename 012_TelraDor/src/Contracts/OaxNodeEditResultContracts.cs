namespace TelraDor.Contracts;

/// <summary>
/// Contract: <c>oax.parameters.set</c>. Publishes full parameters_after for this node.
/// </summary>
public sealed record OaxParametersSetContract(
    OaxNodeId NodeId,
    List<string> Parameters,        // full parameters_after
    int NodesLosingResults,         // nodes losing results
    bool RequiredParameterCleared,  // required_parameter_cleared notice fired
    string? Next);                  // suggested_next

/// <summary>
/// Contract: <c>oax.filter.checked</c>.
/// </summary>
public sealed record OaxFilterCheckedContract(
    OaxNodeId NodeId,
    string Parameter,
    int Conditions,                       // total matched
    int Lanes,                            // total lanes
    int NodesLosingResults,               // nodes losing results
    int? MinConditions,                   // MIN(conditions)
    int RowsDropped,                      // rows dropped
    bool Applied,
    OaxNodeId SourceNode,
    string? SourceResult,
    bool SourceReplaced,
    string? Next);

/// <summary>
/// Contract: <c>oax.importmapping.set</c>. Publishes full columns_after for this node.
/// </summary>
public sealed record OaxImportMappingSetContract(
    OaxNodeId NodeId,
    string Parameter,
    int Columns,                    // Columns after the edit
    OaxRows<OaxImportMappingRowContract> Rows, // full columns_after
    int ColumnsRemoved,             // columns removed by mapping
    int ColumnsChanged,             // columns changed
    bool ColumnsReordered,          // columns reordered
    int NodesLosingResults,         // nodes losing results
    int? MinColumns,                // MIN(columns)
    bool SchemaChanged,             // schema changed (vertical import)
    bool ChangedToText,             // changed to text
    bool Applied,                   // Applied
    string? NotChecked,             // not_checked
    string? Next);                  // suggested_next
