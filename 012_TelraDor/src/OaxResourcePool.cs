using System.Collections.Generic;

namespace TelraDor;

/// <summary>What reading the resources pool comes to - which pool, whether the user's own folders came back
/// empty because the runtime would not give them, and what is in it</summary>
/// <param name="LevelOffered">Whether a pool is offered at the level the user has named.</param>
/// <param name="ProjectReleased">Whether release management is switched on for the project.</param>
/// <param name="LevelsMenuLabel">The caption of the menu a pool is named in, so what the model is told and what
/// the host shows are the same text.</param>
/// <param name="LevelLabel">The caption of an item in it.</param>
public sealed record OaxResourcePoolSnapshot(
    OaxResourcePoolScope Scope,
    bool OwnFoldersWithheld,
    bool LevelOffered,
    bool ProjectReleased,
    string? ReleaseSwitchLabel,
    string? LevelsMenuLabel,
    string? LevelLabel,
    IReadOnlyList<OaxResourceBaseFolder> BaseFolders,
    IReadOnlyList<OaxResourcePoolRow> Rows);

/// <summary>One base resource folder, shipped with the project or the user's own, and whether it is on the
/// network, read-only and reachable.</summary>
public sealed record OaxResourceBaseFolder(
    string Name,
    bool Shipped,
    bool OnNetwork,
    bool ReadOnly,
    bool Reachable);
