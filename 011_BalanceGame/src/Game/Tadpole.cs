using System.Windows;

namespace BalanceGame.Game;

/// <summary>
/// One calm spot-seeking tadpole within a school. It darts back toward its own
/// place around the school's home when it strays, wanders about when close, and
/// keeps clear of its neighbours.
/// </summary>
sealed class Tadpole
{
	/// <summary>Separation target inside a school.</summary>
	const double Spacing = 22;
	/// <summary>Distance from its place beyond which the tadpole darts back.</summary>
	const double AtPlace = 15;

	readonly Random rng;
	readonly PondSection section;
	readonly TadpoleSchool school;
	readonly Vector place;
	Vector velocity;
	double dartTimer;

	public Tadpole(Random rng, PondSection section, TadpoleSchool school, bool legs)
	{
		this.rng = rng;
		this.section = section;
		this.school = school;
		HasLegs = legs;
		// A stable, non-uniform anchor around the school's home.
		var angle = rng.NextDouble() * Math.PI * 2;
		// The square root spreads places evenly over the area of a 70 × 30 ellipse instead of
		// bunching them at the centre.
		var radius = Math.Sqrt(rng.NextDouble());
		place = new Vector(Math.Cos(angle) * radius * 70, Math.Sin(angle) * radius * 30);
		Position = section.Clamped(school.Home + place, 6);
		Heading = rng.NextDouble() < 0.5 ? 0 : Math.PI;
		dartTimer = rng.NextDouble() * 2;
		WigglePhase = rng.NextDouble() * Math.PI * 2;
	}

	public Point Position { get; private set; }
	/// <summary>Facing angle in radians, PI = left.</summary>
	public double Heading { get; private set; }
	/// <summary>Phase of the side-to-side swimming wiggle.</summary>
	public double WigglePhase { get; private set; }
	/// <summary>Whether the tadpole has grown hind legs.</summary>
	public bool HasLegs { get; }

	/// <summary>Advances one fixed step; neighbor repulsion keeps the school a school.</summary>
	public void Update(double dt, List<Tadpole> others)
	{
		dartTimer -= dt;
		if (dartTimer <= 0)
		{
			var toHome = school.Home + place - Position;
			var far = toHome.Length > AtPlace;
			// A strayed tadpole retargets every 0.8–2 s. One near its place waits 2.5–6 s.
			dartTimer = far ? 0.8 + rng.NextDouble() * 1.2 : 2.5 + rng.NextDouble() * 3.5;
			if (!far)
			{
				// Close to its place: wander around the little area.
				toHome = new Vector((rng.NextDouble() - 0.5) * 40, (rng.NextDouble() - 0.5) * 16);
			}
			if (toHome.Length > 1)
			{
				// A strayed tadpole always sets off. One near its place sets off only half the
				// time and otherwise keeps its decaying drift.
				if (far || rng.NextDouble() < 0.5)
				{
					toHome.Normalize();
					velocity = toHome * (far
						? 35 + rng.NextDouble() * 20
						: 20 + rng.NextDouble() * 10);
					var facing = Math.Atan2(toHome.Y, toHome.X);
					// IEEERemainder wraps the difference to -π..π. Heading changes only on turns
					// over 0.6 rad, so small corrections don't flip the facing.
					if (Math.Abs(Math.IEEERemainder(facing - Heading, Math.PI * 2)) > 0.6)
					{
						Heading = facing;
					}
				}
			}
		}
		foreach (var other in others)
		{
			if (ReferenceEquals(other, this)) continue;
			var away = Position - other.Position;
			var distance = away.Length;
			// Coincident tadpoles, which have no defined direction, and those beyond Spacing are
			// skipped.
			if (distance is > 0.01 and < Spacing)
			{
				// The push grows as they close: 12 apart adds 30 per second of speed.
				velocity += away / distance * (Spacing - distance) * 3 * dt;
			}
		}
		// Velocity halves in about 0.23 s.
		velocity *= Math.Exp(-3 * dt);
		Position = section.Clamped(Position + velocity * dt, 6);
		// Wiggles at 6 rad/s at rest and 20 rad/s at speed 40.
		WigglePhase += dt * (6 + velocity.Length * 0.35);
	}
}
