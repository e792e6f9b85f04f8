/*
 * Immutable record pairing an app with its tree node handlers, an error code and a usability flag.
 */
using System.Collections.Generic;
using ApplicationLogic.Apps;
using ApplicationLogic.Tree;
using OAAppFrame;

namespace TelraDor;

public sealed record OaxCustomAppFinding(
    BaseApp App,
    IReadOnlyList<AppNodeHandler> Nodes,
    int ErrorCode,
    bool Usable);
