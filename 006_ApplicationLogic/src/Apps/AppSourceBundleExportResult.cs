namespace ApplicationLogic.Apps
{
    /// <summary>
    /// Result of <see cref="AppMetadataExporter"/> writing a looks source bundle - either the
    /// bundle has been written, or the export was skipped for one of the reasons enumerated in
    /// <see cref="AppSourceBundleSkipReason"/>. Callers that care about the success path read
    /// <see cref="Written"/> + <see cref="FolderPath"/>; tests assert on <see cref="SkipReason"/>.
    /// </summary>
    /// <param name="Written">True when the bundle folder has been created/updated on disk.</param>
    /// <param name="FolderPath">Absolute path to the bundle root; empty when <paramref name="Written" /> is false.</param>
    /// <param name="ScriptCount">Number of scripts that ended up inside the written bundle; 0 when skipped.</param>
    /// <param name="SkipReason">Set only when <paramref name="Written" /> is false; expresses why the export did not run.</param>
    public sealed record AppSourceBundleExportResult(bool Written, string FolderPath, int ScriptCount, AppSourceBundleSkipReason SkipReason);
}
