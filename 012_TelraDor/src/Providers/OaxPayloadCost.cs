using ApplicationLogic.Tree;

namespace TelraDor.Providers;

/// <summary>
/// The size of one answer, decided in advance. The client's tool-output limit is in characters, so
/// the budget of a call is priced in characters too: every kind of record an answer carries has its
/// own rate below, and the number of nodes and edges an answer affords follows from those rates.
/// </summary>
internal static class OaxPayloadCost
{
    /// <summary>One outline node.</summary>
    internal const int PerOutlineNode = 61;

    /// <summary>One detail node at the floor, with nothing released.</summary>
    internal const int PerDetailNode = 227;

    /// <summary>One table column.</summary>
    internal const int PerTableColumn = 8;

    /// <summary>One row of a result column list.</summary>
    internal const int PerResultColumnList = 10;

    /// <summary>One parameter value.</summary>
    internal const int PerParameterValue = 14;

    /// <summary>One node note.</summary>
    internal const int PerNodeNote = 110;

    /// <summary>What detail gains per node once a projection section is released.</summary>
    private const int TypicalParametersPerNode = 8;
    private const int TypicalTableColumnsPerNode = 25;
    /// <summary>
    /// With all four sections released, a detail node costs 227 + 112 + 210 + 55 + 8 = 612. That
    /// affords 19,600 / 612 = 32 nodes, rounded down to 30.
    /// </summary>
    private const int PerDetailNodeWithValues = 112;
    private const int PerDetailNodeWithColumnNames = 210;
    private const int PerDetailNodeWithNotes = 55;
    private const int PerDetailNodeWithNodeName = 8;

    /// <summary>One edge: two short positional ids and a kind.</summary>
    internal const int PerEdge = 34;

    /// <summary>The answer's own framing: counts, continuation state, and a reason that has to survive cutting.</summary>
    internal const int PerAnswer = 600;

    /// <summary>The answer's budget, in characters.</summary>
    internal const int BudgetPerCall = 30_000;

    /// <summary>The share of the budget, after the answer's framing, that is kept for edges.</summary>
    private const double EdgeShare = 1.0 / 3;

    /// <summary>What an answer may spend on nodes - what is left of the budget once the framing and the edges' share are set aside.</summary>
    private static int NodeBudget => (int)((BudgetPerCall - PerAnswer) * (1 - EdgeShare));

    /// <summary>What an answer may spend on edges.</summary>
    private static int EdgeBudget => (int)((BudgetPerCall - PerAnswer) * EdgeShare);

    /// <summary>How many outline nodes the budget affords.</summary>
    internal static int OutlineNodesInBudget => RoundedDown(NodeBudget / PerOutlineNode);

    /// <summary>The estimate's floor: no parameter projection is released at all, so the nodes are priced cheap.</summary>
    internal static int DetailNodesInBudget => DetailNodesInBudgetFor(OaxReleaseLevel.None);

    /// <summary>How many detail nodes the budget affords at one release level's per-node rate.</summary>
    internal static int DetailNodesInBudgetFor(OaxReleaseLevel levels) => RoundedDown(NodeBudget / DetailNodeRate(levels));

    /// <summary>
    /// What one detail node costs at a release level: the floor node plus what each released
    /// projection section adds to it.
    /// </summary>
    internal static int DetailNodeRate(OaxReleaseLevel levels)
    {
        // The floor is always charged. Example: the node budget is (30,000 − 600) × 2/3 = 19,600,
        // so at the floor 19,600 / 227 = 86, rounded down to 80.
        var perNode = PerDetailNode;
        // Every bit of a section's flag must be set. A level that only partly overlaps a section
        // adds nothing for it.
        if ((levels & OaxReleaseLevel.ParameterValues) == OaxReleaseLevel.ParameterValues)
        {
            perNode += PerDetailNodeWithValues;
        }

        if ((levels & OaxReleaseLevel.ColumnNames) == OaxReleaseLevel.ColumnNames)
        {
            perNode += PerDetailNodeWithColumnNames;
        }

        if ((levels & OaxReleaseLevel.NodeComments) == OaxReleaseLevel.NodeComments)
        {
            perNode += PerDetailNodeWithNotes;
        }

        if ((levels & OaxReleaseLevel.NodeNames) == OaxReleaseLevel.NodeNames)
        {
            perNode += PerDetailNodeWithNodeName;
        }

        // Detail adds PerAnswer and 34 per edge to this rate × nodeCount. The edge share 9,800 /
        // 34 = 288 rounds down to 280 edges. So Detail(80, 280, None) = 600 + 18,160 + 9,520 =
        // 28,280, under the 30,000 budget.
        return perNode;
    }

    /// <summary>How many edges the budget affords.</summary>
    internal static int EdgesInBudget => RoundedDown(EdgeBudget / PerEdge);

    /// <summary>
    /// The answer's total character count, priced in the measured classes above.
    /// </summary>
    internal static int Outline(int nodeCount, int edgeCount) => PerAnswer + (PerOutlineNode * nodeCount) + (PerEdge * edgeCount);

    /// <summary>The same total for a detail answer, at one release level's per-node rate.</summary>
    internal static int Detail(int nodeCount, int edgeCount, OaxReleaseLevel levels) => PerAnswer + DetailNodeRate(levels) * nodeCount + (PerEdge * edgeCount);

    /// <summary>Rounds a count down to a multiple of ten.</summary>
    private static int RoundedDown(int value) => (value / PerResultColumnList) * PerResultColumnList;
}
