using System.Windows;

namespace BalanceGame.Game;

/// <summary>
/// One invisible tadpole rest spot that the tadpoles of a school gather around.
/// </summary>
sealed class TadpoleSchool
{
	readonly Random rng;
	readonly PondSection section;
	double moveTimer;

	public TadpoleSchool(Random rng, PondSection section)
	{
		this.rng = rng;
		this.section = section;
		Home = NewHome();
		moveTimer = 25 + rng.NextDouble() * 20;
	}

	/// <summary>The current anchor; a new one is chosen every 25-45s.</summary>
	public Point Home { get; private set; }

	/// <summary>Advances the anchor timer and picks a new spot when it runs out.</summary>
	public void Update(double dt)
	{
		moveTimer -= dt;
		if (moveTimer > 0) return;
		moveTimer = 25 + rng.NextDouble() * 20;
		Home = NewHome();
	}

	/// <summary>0.4: near a shore; 0.75: a plant root; otherwise above a stone.</summary>
	Point NewHome()
	{
		// 40% near a shore, 35% at a plant if there are any, otherwise at a stone. Open water is
		// used only when there are no stones.
		var roll = rng.NextDouble();
		Point home;
		if (roll < 0.4)
		{
			var x = rng.NextDouble() < 0.5
				? section.WaterLeft + 50 + rng.NextDouble() * 100
				: section.WaterRight - 50 - rng.NextDouble() * 100;
			// Halfway between y 195 and the bed at x.
			home = new Point(x, (PondSection.Surface + section.GroundY(x)) / 2);
		}
		else if (roll < 0.75 && section.Plants.Count > 0)
		{
			var plant = section.Plants[rng.Next(section.Plants.Count)];
			home = new Point(plant.Root.X, plant.Root.Y - 25);
		}
		else if (section.Stones.Count > 0)
		{
			var stone = section.Stones[rng.Next(section.Stones.Count)];
			home = new Point(stone.X, stone.Y - stone.RadiusY - 15);
		}
		else
		{
			home = section.RandomOpenWater();
		}
		// Every choice, the shore spot included, is clamped inside the section with a 15 margin.
		return section.Clamped(home, 15);
	}
}
