using System.Windows.Media;

namespace BalanceGame.Rendering;

/// <summary>
/// Outline and vein geometries indexed by leaf shape: six shapes, all authored on the same frame (about ±1 unit lengthwise) so the renderer can scale a shared unit set to any size.
/// </summary>
internal static class LeafShapes
{
    /// <summary>
    /// Both arrays are indexed by the same shape number and always have the same length and order.
    /// </summary>
    public static readonly Geometry[] Outlines;
    public static readonly Geometry[] Veins;

    /// <summary>Midrib plus three pairs of side veins.</summary>
    private const string PinnateVeins = "M 0,-0.85 L 0,1.25 M 0,-0.3 L 0.35,-0.55 M 0,0.1 L 0.4,-0.1 M 0,0.45 L 0.35,0.3 M 0,-0.3 L -0.35,-0.55 M 0,0.1 L -0.4,-0.1 M 0,0.45 L -0.35,0.3";

    /// <summary>
    /// Any vein path ending beyond y = 1 runs past the tip of its outline. A parse error or a count
    /// mismatch here fails type initialization, so every later use of LeafShapes throws.
    /// </summary>
    static LeafShapes()
    {
        (string outline, string veins)[] set =
        {
            // pointed elliptic
            ("M 0,-1 C 0.55,-0.6 0.55,0.6 0,1 C -0.55,0.6 -0.55,-0.6 0,-1 Z", PinnateVeins),
            // wider-bellied pointed oval
            ("M 0,-1 C 0.8,-0.5 0.7,0.7 0,1 C -0.7,0.7 -0.8,-0.5 0,-1 Z", PinnateVeins),
            // star: pointed rays with veins meeting at a small hub
            (
                "M 0,-1 L 0.2,-0.5 L 0.55,-0.7 L 0.45,-0.25 L 0.95,-0.2 L 0.6,0.15 L 0.75,0.45 L 0.25,0.35 L 0.1,0.75 L 0,0.8 L -0.1,0.75 L -0.25,0.35 L -0.75,0.45 L -0.6,0.15 L -0.95,-0.2 L -0.45,-0.25 L -0.55,-0.7 L -0.2,-0.5 Z",
                "M 0,0.6 L 0,-0.9 M 0,0.4 L 0.85,-0.2 M 0,0.4 L -0.85,-0.2 M 0,0.5 L 0.6,0.42 M 0,0.5 L -0.6,0.42 M 0,0.6 L 0,1.2"
            ),
            // paired lobes meeting at a notch, veins fanning out from the stalk
            (
                "M 0,0.9 C -0.3,0.4 -0.9,-0.1 -0.85,-0.55 C -0.5,-0.8 -0.15,-0.7 0,-0.5 C 0.15,-0.7 0.5,-0.8 0.85,-0.55 C 0.9,-0.1 0.3,0.4 0,0.9 Z",
                "M 0,0.9 L 0,1.3 M 0,0.9 L -0.6,-0.55 M 0,0.9 L -0.3,-0.62 M 0,0.9 L 0,-0.45 M 0,0.9 L 0.3,-0.62 M 0,0.9 L 0.6,-0.55"
            ),
            // lobed outline
            ("M 0,-1 C 0.3,-0.95 0.15,-0.7 0.4,-0.65 C 0.65,-0.6 0.3,-0.35 0.5,-0.2 C 0.7,-0.05 0.4,0.15 0.5,0.3 C 0.6,0.5 0.25,0.55 0.2,0.75 L 0,0.9 L -0.2,0.75 C -0.25,0.55 -0.6,0.5 -0.5,0.3 C -0.4,0.15 -0.7,-0.05 -0.5,-0.2 C -0.3,-0.35 -0.65,-0.6 -0.4,-0.65 C -0.15,-0.7 -0.3,-0.95 0,-1 Z",
                PinnateVeins
            ),
            // narrow lens with a single vein
            ("M 0,-1 C 0.25,-0.5 0.25,0.5 0,1 C -0.25,0.5 -0.25,-0.5 0,-1 Z", "M 0,-0.9 L 0,1.2"),
        };
        // The shape count must equal Leaf.ShapeCount, because leaves index these arrays directly
        // by shape.
        if (set.Length != Game.Leaf.ShapeCount) throw new InvalidOperationException("Leaf shape table does not match Leaf.ShapeCount.");
        Outlines = set.Select(s => (Geometry)Frozen(s.outline)).ToArray();
        Veins = set.Select(s => (Geometry)Frozen(s.veins)).ToArray();
    }

    private static Geometry Frozen(string markup)
    {
        // Path markup syntax; malformed markup throws here.
        var g = Geometry.Parse(markup);
        // Frozen geometries are read-only, can be shared between threads and need no change
        // tracking when drawn repeatedly.
        g.Freeze();
        return g;
    }
}
