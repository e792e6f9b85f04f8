using System.Text.Json.Serialization;

namespace TelraDor.Contracts;

/// <summary>
/// Whether an instance is actually doing anything.
/// </summary>
public sealed record OaxInstanceActivityContract(
    string Activity,
    string Hint,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] long? UiIdleMs,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] long? RunIdleMs,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] long? CurrentStepRunningMs,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] int? StepsRemaining,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] OaxNodeId? CurrentStepId,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? CurrentStepName,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] bool? IsExecuting);
