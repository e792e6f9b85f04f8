/*
 * Declares what tools can reach in the running instance. The only property is IdHashes; everything
 * else is a method. Project reads and changes are passed in as callbacks over OaxProjectAccess or
 * OaxProjectMutation, and each callback's result comes back as the task's value. Consent and
 * serving checks take an OaxDataClass, the same type that IOaxEgressPolicy and IOaxSubToolProvider
 * use to group tools and data.
 */
using ApplicationLogic.Apps;
using ApplicationLogic.Tree;

namespace TelraDor;

/// <summary>
/// What the tools get from the running instance: app store, project, resource pool, approvals,
/// consent, session pairing and runs.
/// </summary>
public interface IOaxMcpContext
{
    Task<IReadOnlyList<BaseApp>> GetAppStoreSnapshotAsync(CancellationToken ct);

    Task<OaxInstanceInfo> GetInstanceInfoAsync(CancellationToken ct);

    Task<OaxResourcePoolSnapshot> GetResourcePoolAsync(CancellationToken ct);

    OaxIdHashHandler IdHashes { get; }

    /// <summary>
    /// The reason comes back through an out parameter next to the boolean, so one call yields both.
    /// </summary>
    bool IsBusy(out string? reason);

    OaxActivity GetActivity(out string? hint);

    OaxRunSigns GetRunSigns();

    OaxAppDocumentation? TryGetCuratedDocumentation(string globalId, string version);

    OaxConceptLibrary GetConceptLibrary();

    OaxAppDocLibrary GetAppDocLibrary();

    Task<T> BuildFromProjectAsync<T>(Func<OaxProjectAccess, T> build, CancellationToken ct);

    Task<T> MutateProjectAsync<T>(Func<OaxProjectMutation, T> mutate, CancellationToken ct);

    /// <summary>
    /// The target, and the destination when one is given, are passed as functions from
    /// OaxProjectAccess to a BaseNodeHandler rather than as nodes. resolveDestination defaults to
    /// null, so callers may leave it out.
    /// </summary>
    Task<OaxApprovalState> AskForApprovalAsync(string sessionId, OaxApprovalSubject subject,
        Func<OaxProjectAccess, BaseNodeHandler> resolveTarget, CancellationToken ct,
        Func<OaxProjectAccess, BaseNodeHandler>? resolveDestination = null);

    OaxAppSourceState GetAppSourceState();

    bool IsAppSourceOffered();

    /// <summary>
    /// BeginAppSourceRead and TryTakeAppSourceStretch take the same session id and content hash.
    /// The second also takes a file and an offset, and reports through its boolean whether a
    /// stretch was taken.
    /// </summary>
    void BeginAppSourceRead(string sessionId, string contentHash, int stretches);

    bool TryTakeAppSourceStretch(string sessionId, string contentHash, string file, int offset);

    bool MayReadAppSource(BaseApp app);

    IReadOnlyList<OaxCustomAppFinding> FindCustomApps();

    bool IsReviewableCustomApp(AppNodeHandler node);

    void MarkCustomAppReviewed(AppNodeHandler node, string via);

    Task<OaxRunState> RunNodeAsync(OaxRunRequest request, CancellationToken ct);

    Task<OaxStatisticsReadOutcome> AskAndComputeColumnStatisticsAsync(OaxStatisticsReadRequest request,
        CancellationToken ct);

    OaxConsentState GetConsentState(OaxDataClass dataClass);

    bool IsServed(OaxDataClass dataClass);

    bool IsSessionUnlocked(string sessionId);

    OaxUnlockResult TryUnlockSession(string sessionId, string pin);

    Task<OaxPinPromptResult> TryPairSessionByPromptAsync(string sessionId, CancellationToken ct);

    string DescribePairingState(string sessionId);

    string DescribePinLocation();

    OaxRunThroughStoppedException? TakeRunThroughEndNotice(string sessionId);

    string? TakeRunThroughRunEndNotice(string sessionId);

    /// <summary>
    /// The end notice comes back through an out parameter alongside the close result.
    /// </summary>
    OaxRunThroughCloseResult CloseRunThroughPackage(string sessionId, out string? endNotice);
}
