
namespace TelraDor.Contracts;

/// <summary>
/// 単一ノードまたは bounded header を実行した結果。
/// </summary>
/// <param name="LocalId">実行要求の起点ノード id。</param>
/// <param name="Mode">実行モードを表す code。</param>
/// <param name="Outcome">実行結果を表す code。</param>
/// <param name="Executed">実行された件数。未設定時は null。</param>
/// <param name="Failed">失敗した件数。未設定時は null。</param>
/// <param name="Aborted">中止された件数。未設定時は null。</param>
/// <param name="NotExecuted">実行されなかった件数。未設定時は null。</param>
/// <param name="Frontline">失敗内容の一覧。</param>
/// <param name="FrontlineOmitted"><c>Frontline</c> が省略された場合に true。</param>
/// <param name="AbortedAt">中止されたノードの一覧。</param>
/// <param name="AbortedAtOmitted"><c>AbortedAt</c> が省略された場合に true。</param>
/// <param name="PredecessorsRun">実行された predecessor の一覧。</param>
/// <param name="PredecessorsRunOmitted"><c>PredecessorsRun</c> が省略された場合に true。</param>
/// <param name="NeedsUser">人間の関与が必要なノードの一覧。</param>
/// <param name="NeedsUserOmitted"><c>NeedsUser</c> が省略された場合に true。</param>
/// <param name="CanFill">値を入力できるセルの一覧。</param>
/// <param name="CanFillOmitted"><c>CanFill</c> が省略された場合に true。</param>
/// <param name="Hint">reader 向けの短い案内。</param>
public sealed record OaxExecutionResultContract(
    OaxNodeId LocalId,
    string Mode,
    string Outcome,
    int? Executed = null,
    int? Failed = null,
    int? Aborted = null,
    int? NotExecuted = null,
    OaxRows<OaxExecutionFailureContract>? Frontline = null,
    bool FrontlineOmitted = false,
    OaxRows<OaxExecutionAbortContract>? AbortedAt = null,
    bool AbortedAtOmitted = false,
    OaxRows<OaxExecutionPredecessorContract>? PredecessorsRun = null,
    bool PredecessorsRunOmitted = false,
    OaxRows<OaxExecutionWallContract>? NeedsUser = null,
    bool NeedsUserOmitted = false,
    OaxRows<OaxExecutionFillableContract>? CanFill = null,
    bool CanFillOmitted = false,
    string? Hint = null);
