/*
 * Enumerations shared by the tool layer for activity, approvals, consent classes, statistics, run
 * outcomes and run-through packages. All of them except OaxReleaseLevel get implicit values
 * counting up from zero, so a defaulted field holds the first member listed. OaxReleaseLevel is a
 * bit-flag set.
 */
namespace TelraDor;

public enum OaxActivity
{
    None,
    LongOperation,
    AppStoreReloading,
    ResultsRestoring,
}

public enum OaxAppSourceState
{
    Available,
    NotDeveloperMode,
    NoVendorKey,
}

public enum OaxApprovalKind
{
    InsertNode,
    InsertBranch,
    SetParameters,
    SetFilter,
    SetImportMapping,
    SetColumnMapping,
    RenameNode,
    MoveNode,
    CopyNode,
    ReadColumnStatistics,
    ShowNode,
    ExecuteNode,
    ExecuteBranch,
    RunThroughPackage,
    ReadAppSource,
    MarkCustomApp,
}

public enum OaxApprovalState
{
    NotAsked,
    Approved,
    Refused,
    LineReleased,
}

public enum OaxAssignmentDisplay
{
    Value,
    Reference,
    Removed,
    Multiple,
    Edited,
}

public enum OaxColumnStatisticsOutcome
{
    Delivered,
    LevelNotReleased,
    NotATableResult,
    TableUnavailable,
}

public enum OaxColumnStatisticsState
{
    Available,
    NotComputed,
    UnknownColumn,
    Aborted,
}

/// <summary>
/// This type chooses what IOaxEgressPolicy.IsAllowed checks and which class an IOaxSubToolProvider
/// serves. It is also the argument to GetConsentState and IsServed.
/// </summary>
public enum OaxDataClass
{
    InstanceInfo,
    AppStoreMetadata,
    ConceptDocs,
    AppDocs,
    ProjectStructure,
    ProjectData,
    ResultStatistics,
    ProjectExecution,
    SourceCode,
    Filesystem,
    ResourcePool,
}

public enum OaxIdFailure
{
    None,
    Unknown,
    NotUnique,
    WrongNamespace,
}

public enum OaxPinPromptState
{
    NotAsked,
    Asking,
    AlreadyPaired,
    InstanceBusy,
    WrongPin,
    Locked,
}

/// <summary>
/// Each member is a distinct power of two, so levels combine with bitwise or. For example,
/// ColumnNames | NodeNames is 2 + 16 = 18, and None (0) means no level is set.
/// </summary>
[Flags]
public enum OaxReleaseLevel
{
    None = 0,
    ParameterValues = 1,
    ColumnNames = 2,
    NodeComments = 4,
    AppTexts = 8,
    NodeNames = 16,
    StatisticValues = 32,
    Execution = 64,
    ResourcePool = 128,
}

public enum OaxResourcePoolScope
{
    TestDataOnly,
    Full,
}

/// <summary>
/// Completed is the first member, so an unassigned OaxRunState reads as Completed.
/// </summary>
public enum OaxRunState
{
    Completed,
    Aborted,
    StillRunning,
    PredecessorsMissing,
    PredecessorsFailed,
    NotStarted,
}

public enum OaxRunThroughCloseResult
{
    Closed,
    AlreadyClosed,
    NotInMode,
}

public enum OaxRunThroughEndReason
{
    SwitchedOff,
    LevelsChanged,
    PackageQuestionUnanswered,
    CouplingEnded,
    ReleaseWithdrawn,
    ProjectChanged,
    SnapshotRestored,
    RunAborted,
    RunFailed,
}

public enum OaxRunThroughPackageState
{
    Open,
    AwaitingPackageQuestion,
    Declined,
}

public enum OaxRunThroughVerdict
{
    NotInMode,
    Approve,
    PackageUsedUp,
    AskPackageQuestion,
    Ended,
}

public enum OaxStatisticsComputation
{
    None,
    Completed,
    Aborted,
    Failed,
    StillRunning,
}

public enum OaxUnlockStatus
{
    Unlocked,
    WrongPin,
    Locked,
    PinMissing,
    InstanceBusy,
}
