using System.Windows;
using System.Windows.Media;

namespace BalanceGame.Game;

/// <summary>Kind of an underwater plant.</summary>
enum PlantKind { Ribbon, Waterweed, Milfoil }

/// <summary>One decorative plant's footprint on the section's lake bed.</summary>
sealed record PlantStand(double X, double HalfWidth);

/// <summary>A lily pad floating on the surface, anchored by a stem to its root.</summary>
sealed class SectionPad
{
	readonly double restX;
	readonly double phase;
	readonly double bow;

	public SectionPad(Random rng, double x, double size, bool hasFlower, Color flowerColor, Point root)
	{
		restX = x;
		X = x;
		Size = size;
		HasFlower = hasFlower;
		FlowerColor = flowerColor;
		Root = root;
		phase = rng.NextDouble() * Math.PI * 2;
		bow = (rng.NextDouble() - 0.5) * 60;
	}

	public double X { get; private set; }
	public double Size { get; }
	public bool HasFlower { get; }
	public Color FlowerColor { get; }
	public Point Root { get; }
	/// <summary>Stem bezier control points from the root to the pad.</summary>
	public Point StemControl1 { get; private set; }
	public Point StemControl2 { get; private set; }
	public double Y { get; private set; } = 195;

	public void Update(PondSection section, double wind)
	{
		// The pad drifts slowly around its rest spot and is pushed by the wind.
		const double driftRate = 0.21;
		// Drifts ±10 around its rest spot, one cycle about every 30 s (2π / 0.21), plus 6 per unit
		// of wind.
		X = restX + 10 * Math.Sin(section.Time * driftRate + phase) + wind * 6;
		Y = section.SurfaceY(X);
		var rise = Root.Y - Y;
		// The current is sampled at the stem's midpoint. bow is a fixed bend of up to ±30 per pad.
		var bend = bow + 4 * section.Current(X, Y + rise / 2, section.Time);
		// Controls sit 40% of the rise above the root and 30% below the pad.
		StemControl1 = new Point(Root.X + bend, Root.Y - rise * 0.4);
		StemControl2 = new Point(X + bend * 0.5, Y + rise * 0.3);
	}
}

/// <summary>
/// A snail that crawls along the pond bed, over stones and up plant stalks.
/// On a stone it follows the ellipse's outline; on a stalk it follows the plant's
/// joints, which bend with the water's current. Its shell stays upright on every
/// track, and it may retract when it stops.
/// </summary>
sealed class WaterSnail
{
	/// <summary>
	/// Radians below the centre line where a stone's arc meets the ground. Its cosine, about 0.937,
	/// gives the foot span as a fraction of RadiusX.
	/// </summary>
	const double StoneFoot = 0.357;
	const double ClimbChance = 0.6;
	const double StalkChance = 0.3;

	readonly Random rng;
	readonly PondSection section;
	readonly double speed;
	SnailTrack track;
	int direction;
	double x;            // position along the ground
	double angle;        // progress around a stone (radians)
	double along;        // progress along a stalk (0 = root)
	double stalkTop;
	int side;
	Stone? stone;
	WaterPlant? stalk;
	double pause;
	double pauseTimer;
	bool retracting;

	public WaterSnail(Random rng, PondSection section, SnailKind kind)
	{
		this.rng = rng;
		this.section = section;
		Kind = kind;
		speed = 2.5 + rng.NextDouble() * 1.5;
		direction = rng.NextDouble() < 0.5 ? 1 : -1;
		pauseTimer = 10 + rng.NextDouble() * 20;
		x = section.WaterLeft + 80 + rng.NextDouble() * (section.WaterRight - section.WaterLeft - 160);
		// Placed on the ground first, so Position is valid before any stone is found.
		Place();

		// Starting on top of a stone: climb onto it.
		foreach (var candidate in section.Stones)
		{
			// A start within the foot span, ±0.937 × RadiusX around the stone's centre, puts the
			// snail on the stone instead.
			if (Math.Abs(x - candidate.X) < candidate.RadiusX * Math.Cos(StoneFoot))
			{
				StartOn(candidate);
				break;
			}
		}
	}

	public SnailKind Kind { get; }

	public void StartOn(Stone on)
	{
		track = SnailTrack.Stone;
		stone = on;
		// Somewhere on the stone's upper arc.
		angle = Math.PI + StoneFoot + rng.NextDouble() * (Math.PI - 2 * StoneFoot);
		// The start angle lies on the upper arc, away from both feet.
		Place();
	}

	public void StartOn(WaterPlant plant)
	{
		track = SnailTrack.Stalk;
		stalk = plant;
		side = rng.NextDouble() < 0.5 ? 1 : -1;
		// The snail turns back somewhere between 30% and 70% of the stalk's height.
		stalkTop = 0.3 + rng.NextDouble() * 0.4;
		along = rng.NextDouble() * stalkTop;
		Place();
	}
	public Point Position { get; private set; }
	public Vector Along { get; private set; } = new Vector(1, 0);   // unit, body axis
	public Vector Up { get; private set; } = new Vector(0, -1);      // unit, body +Y
	public double Retracted { get; private set; }                    // 0 = out, 1 = in

	/// <summary>Advances the snail one fixed tick.</summary>
	public void Update(double dt)
	{
		if (pause > 0)
		{
			// Retract or extend the body while stopped.
			pause -= dt;
			if (pause <= 0)
				pauseTimer = 10 + rng.NextDouble() * 20;
			// Retracts only while more than 1 s of pause is left, so the last second draws the
			// body back out. Full travel takes about 0.67 s.
			Retracted = Math.Clamp(Retracted + (retracting && pause > 1 ? dt : -dt) * 1.5, 0, 1);
			Place();
			return;
		}

		// When its own rest timer runs out it pauses.
		if ((pauseTimer -= dt) <= 0)
		{
			// The pause starts on the next update; this step still crawls.
			pause = 3 + rng.NextDouble() * 5;
			retracting = rng.NextDouble() < 0.5;
		}
		// The body extends while the snail is moving.
		Retracted = Math.Max(0, Retracted - dt * 1.5);

		var step = speed * dt;
		switch (track)
		{
			case SnailTrack.Ground:
				CrawlGround(step);
				break;
			case SnailTrack.Stone:
				CrawlStone(step);
				break;
			case SnailTrack.Stalk:
				CrawlStalk(step);
				break;
		}
		Place();
	}

	void CrawlGround(double step)
	{
		var next = x + direction * step;
		if (next < section.WaterLeft + 40 || next > section.WaterRight - 40)
		{
			direction = -direction;
			return;
		}
		// A stone lying between the current position and the next one.
		foreach (var candidate in section.Stones)
		{
			// The foot on the side the snail approaches from: the left foot when moving right.
			var bump = candidate.X - direction * candidate.RadiusX * Math.Cos(StoneFoot);
			// A sign change or zero means this step reaches or crosses the foot.
			if ((x - bump) * (next - bump) <= 0)
			{
				// It climbs only 60% of the time, otherwise it turns back.
				if (rng.NextDouble() < ClimbChance)
				{
					track = SnailTrack.Stone;
					stone = candidate;
					// Enters at the near end of the arc. The angle then runs from π − StoneFoot
					// over the top to 2π + StoneFoot, or back the other way.
					angle = direction > 0
						? Math.PI - StoneFoot
						: 2 * Math.PI + StoneFoot;
				}
				else
					direction = -direction;
				// Turning back uses up the step without moving.
				return;
			}
		}
		// A plant root between the current position and the next one.
		foreach (var plant in section.Plants)
		{
			var root = plant.Root.X;
			// Checked only when no stone was met this step. Each root crossing has a 30% chance of
			// a climb.
			if ((x - root) * (next - root) <= 0 && rng.NextDouble() < StalkChance)
			{
				StartOn(plant);
				// StartOn picks a random height; a snail climbing from the ground instead starts
				// at the root and heads up.
				along = 0;
				direction = 1;
				return;
			}
		}
		x = next;
	}

	void CrawlStone(double step)
	{
		var stone = this.stone!;
		var meanRadius = (stone.RadiusX + stone.RadiusY) / 2.0;
		// Arc length is approximated with the mean radius, so speed along an elongated stone
		// varies.
		angle += direction * step / meanRadius;
		// Off the end of its arc it steps down to the ground.
		var arc = angle > Math.PI - StoneFoot && angle < 2 * Math.PI + StoneFoot;
		if (arc) return;
		// Lands 2 past the far foot, so the next ground step does not meet the same stone's foot
		// again.
		x = stone.X + direction * stone.RadiusX * Math.Cos(StoneFoot) + direction * 2;
		track = SnailTrack.Ground;
		this.stone = null;
	}

	void CrawlStalk(double step)
	{
		var plant = stalk!;
		along += direction * step / plant.Height;
		if (along >= stalkTop)
		{
			along = stalkTop;
			direction = -1;
			return;
		}
		if (along <= 0)
		{
			// Back down to the ground next to the root.
			x = plant.Root.X + (rng.NextDouble() < 0.5 ? 2 : -2);
			// Facing away from the root keeps the next steps from crossing it again.
			direction = x > plant.Root.X ? 1 : -1;
			track = SnailTrack.Ground;
			stalk = null;
		}
	}

	// Position, facing, and shell-up along the current track. On the stone track the
	// body sits on the ellipse's outline and tilts with it.
	void Place()
	{
		switch (track)
		{
			case SnailTrack.Ground:
			{
				var ground = section.GroundY(x);
				// Central difference over ±1. Up is the slope turned a quarter turn, which gives
				// (0, -1) on level ground.
				var slope = new Vector(2, section.GroundY(x + 1) - section.GroundY(x - 1));
				slope.Normalize();
				Position = new Point(x, ground);
				Along = slope * direction;
				Up = new Vector(slope.Y, -slope.X);
				break;
			}
			case SnailTrack.Stone:
			{
				var stone = this.stone!;
				// Degrees to radians.
				var tilt = stone.Rotation / 180 * Math.PI;
				var cos = Math.Cos(tilt);
				var sin = Math.Sin(tilt);
				var offset = new Vector(stone.RadiusX * Math.Cos(angle), stone.RadiusY * Math.Sin(angle));
				// Gradient of the ellipse, i.e. its outward normal before rotation.
				var outward = new Vector(Math.Cos(angle) / stone.RadiusX, Math.Sin(angle) / stone.RadiusY);
				// Derivative of offset with respect to angle, i.e. the outline's tangent.
				var forward = new Vector(-stone.RadiusX * Math.Sin(angle), stone.RadiusY * Math.Cos(angle));
				outward.Normalize();
				forward.Normalize();
				Position = stone.Center + Rotate(offset, cos, sin);
				Up = Rotate(outward, cos, sin);
				Along = Rotate(forward, cos, sin) * direction;
				break;
			}
			case SnailTrack.Stalk:
			{
				// The stalk's joints form its centerline; the body lies along it and
				// the shell sits on the snail's chosen side.
				var points = stalk!.Joints;
				var t = along * (points.Length - 1);
				// Caps index so that along = 1 uses the last segment at its end.
				var index = Math.Min((int)t, points.Length - 2);
				var tangent = points[index + 1] - points[index];
				// Interpolation uses the unnormalized segment vector, so it must come before
				// Normalize.
				Position = points[index] + tangent * (t - index);
				tangent.Normalize();
				Along = tangent * direction;
				// side picks which side of the stalk the shell faces.
				Up = new Vector(-tangent.Y, tangent.X) * side;
				break;
			}
		}
	}

	static Vector Rotate(Vector v, double cos, double sin) =>
		new Vector(v.X * cos - v.Y * sin, v.X * sin + v.Y * cos);
}
