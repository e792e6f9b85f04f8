using System.Windows;

namespace BalanceGame.Game;

/// <summary>A silhouette tree for the distant range or the nearer hills.</summary>
sealed class Tree
{
	public Tree(TreeKind kind, double x, bool far, double size, double phase)
	{
		Kind = kind;
		X = x;
		Far = far;
		Size = size;
		Phase = phase;
	}

	public TreeKind Kind { get; }
	public double X { get; }
	public bool Far { get; }
	public double Size { get; }
	public double Phase { get; }
	/// <summary>Spring response from wind and gusts (radians).</summary>
	public double Sway { get; private set; }

	double swayVelocity;

	/// <summary>Horizontal position of the windsock, kept clear of trees.</summary>
	const double WindsockX = 160;

	public void Update(double dt, double wind, double time)
	{
		// Willows follow the wind most, poplars a little less, other trees least.
		var heaviness = Kind switch { TreeKind.Willow => 1.0, TreeKind.Poplar => 0.9, _ => 0.6 };
		// Stiffer when small.
		var stiffness = 5 + (1 - Size) * 4;
		var breeze = 0.15 * Math.Sin(time * 0.9 + Phase) + 0.08 * Math.Sin(time * 2.3 + Phase * 1.7);
		// The 0.3 floor keeps trees swaying a little even with no wind.
		var scaledBreeze = (0.3 + Math.Abs(wind)) * breeze;
		var target = wind * heaviness + scaledBreeze;
		// Damped spring toward the target. Stiffness runs from 5 at Size 1 to 7.2 at Size 0.45,
		// and damping is fixed at 1.5.
		swayVelocity += (stiffness * (target - Sway) - 1.5 * swayVelocity) * dt;
		Sway += swayVelocity * dt;
	}

	/// <summary>Plants the background: a far row and a near row of randomly spaced
	/// trees with slight random size and sway, clear of the windsock.</summary>
	/// <param name="rng">Random source.</param>
	public static List<Tree> PlantBackground(Random rng)
	{
		var trees = new List<Tree>();
		void Row(bool far, int wanted, double period, double min, double max)
		{
			var placed = 0;
			// At most 200 tries per row, so a crowded row may end with fewer trees than wanted.
			for (var attempt = 0; attempt < 200 && placed < wanted; attempt++)
			{
				var x = 40 + rng.NextDouble() * 1200;
				if (Math.Abs(x - WindsockX) < (far ? 40 : 70)) continue;
				// Spacing is checked only against trees of the same row.
				if (trees.Any(t => t.Far == far && Math.Abs(t.X - x) < period)) continue;
				var roll = rng.NextDouble();
				// The cast to TreeKind below relies on its numeric order: 40% kind 0, 35% kind 1,
				// 25% kind 2.
				var kind = roll < 0.4 ? 0 : roll < 0.75 ? 1 : 2;
				var size = min + (max - min) * rng.NextDouble();
				trees.Add(new Tree((TreeKind)kind, x, far, size, rng.NextDouble() * Math.PI * 2));
				++placed;
				// A second poplar right next to a poplar for the occasional twin.
				if (kind == (int)TreeKind.Poplar && rng.NextDouble() < 0.5
					&& x + 28 < 1260
					&& Math.Abs(x + 28 - WindsockX) >= (far ? 40 : 70))
				{
					// The twin is not spacing-checked and does not count toward the wanted number.
					trees.Add(new Tree(TreeKind.Poplar, x + 28, far,
						size * 0.88, rng.NextDouble() * Math.PI * 2));
				}
			}
		}
		// Far row: 3–5 trees at least 90 apart, size 0.45–0.7. Near row: 2–4 trees at least 170
		// apart, size 0.8–1.05.
		Row(true, 3 + rng.Next(3), 90, 0.45, 0.7);
		Row(false, 2 + rng.Next(3), 170, 0.8, 1.05);
		return trees;
	}
}
