using System.Windows;

namespace BalanceGame.Game;

/// <summary>
/// A decorative underwater plant. The polyline moves with the water's current
/// field (the same one bubbles ride), sampled by height with a lag that runs
/// from root to tip.
/// </summary>
sealed class WaterPlant
{
	readonly double phase;
	readonly double sway;
	readonly double lean;

	public WaterPlant(Random rng, PlantKind kind, Point root, double height, bool front)
	{
		Kind = kind;
		Root = root;
		Height = height;
		Front = front;
		Shade = rng.Next(3);
		phase = rng.NextDouble() * Math.PI * 2;
		var step = kind switch
		{
			PlantKind.Ribbon => 16.0,
			PlantKind.Waterweed => 9.0,
			_ => 11.0
		};
		// At least 6 segments, plus one point so that both root and tip have a joint. A 100-high
		// Ribbon gets 7.
		Joints = new Point[Math.Max(6, (int)(height / step)) + 1];
		sway = (kind == PlantKind.Ribbon ? 0.02 : 0.012) * height;
		lean = (rng.NextDouble() - 0.5) * 0.15 * height;
		LeafLength = kind == PlantKind.Waterweed ? 7 + rng.NextDouble() * 2 : 10 + rng.NextDouble() * 3;
	}

	public PlantKind Kind { get; }
	public Point Root { get; }
	public double Height { get; }
	public bool Front { get; }
	public int Shade { get; }          // shade index within the leaf color
	public double LeafLength { get; }
	public Point[] Joints { get; }

	/// <summary>Recomputes joint positions from the current water currents.</summary>
	public void Update(PondSection section)
	{
		var t = section.Time;
		for (var index = Joints.Length - 1; index >= 0; index--)
		{
			// 0 at the root, 1 at the tip. Joints always holds at least 7 points, so this never
			// divides by zero.
			var along = (double)index / (Joints.Length - 1);
			var y = Root.Y - along * Height;
			// The current reaches higher joints a little later.
			var inflow = section.Current(Root.X, y, t - along * 1.2 + phase * 0.3);
			// A slow sway of its own, added on top of the current.
			var lead = 0.25 * Math.Sin(t * 0.35 + phase + along * 2);
			// Bending increases from root to tip.
			var offset = (lean + sway * (inflow + lead)) * Math.Pow(along, 1.5);
			// along^1.5 keeps the root fixed (offset 0) and gives the midpoint about 35% of the
			// tip's bend.
			Joints[index] = new Point(Root.X + offset, y);
		}
	}
}
