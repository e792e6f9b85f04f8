using ApplicationLogic.Apps;
using ApplicationLogic.Tree;

namespace TelraDor;

/// <summary>A request to insert one app node under <paramref name="Parent"/>.</summary>
/// <param name="App">The installed app the node is built from.</param>
/// <param name="Parent">The node the new one goes under.</param>
/// <param name="Index">The child index; -1 appends.</param>
/// <param name="DisplayName">The node's own name, or null for the app's name.</param>
public sealed record OaxInsertAppNodeRequest(BaseApp App, BaseNodeHandler Parent, int Index, string? DisplayName);
