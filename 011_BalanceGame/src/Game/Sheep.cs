using System.Windows;

namespace BalanceGame.Game;

/// <summary>A sheep on its wandering tour of the sections. y = GroundY is the
/// baseline the renderer draws relative to.</summary>
sealed class Sheep
{
	public Sheep(Random rng, int direction, double x, double groundY,
		int wool, int tint, IDrinkingWater? pond, double? depth = null)
	{
		this.rng = rng;
		this.pond = pond;
		Direction = direction;
		X = x;
		GroundY = groundY;
		// Lower sheep are nearer and drawn larger.
		Depth = depth ?? 0.8 + (groundY - 640) / 72 * 0.3;
		// At groundY 640, Depth is 0.8 and Scale 2.4; at 712, Depth is 1.1 and Scale 3.3. Speed is
		// scaled by Depth too.
		Scale = Depth * 3;
		Speed = (16 + rng.NextDouble() * 6) * Depth;
		Wool = Math.Clamp(wool, 0, WoolCount - 1);
		Tint = Math.Clamp(tint, -2, 2);
		WalkPhase = rng.NextDouble() * Math.PI * 2;
		walkTimer = 3 + rng.NextDouble() * 5;

		bleatTimer = 3 + rng.NextDouble() * 10;
		VoicePitch = 0.87 + rng.NextDouble() * 0.28;
	}

	/// <summary>Sheep wool colors: classic white, deep black.</summary>
	public const int WoolCount = 2;

	readonly Random rng;
	readonly IDrinkingWater? pond;
	double time;
	double walkTimer;
	double stateTimer;
	double lapTimer;
	double bleatTimer;

	/// <summary>True on the single update a bleat fires.</summary>
	public bool Bleated { get; private set; }

	bool OnScreen => X > 0 && X < GameWorld.Width;
	public Rect Bounds
	{
		get
		{
			var rear = 18.0 * Scale;
			var front = 22.0 * Scale;
			return new Rect(Direction > 0 ? X - rear : X - front,
				GroundY - 25.0 * Scale, rear + front, 25.0 * Scale);
		}
	}
	public int Direction { get; private set; }
	public double X { get; private set; }
	public double GroundY { get; }
	public double Depth { get; }
	public double Scale { get; }
	public double Speed { get; }
	public double VoicePitch { get; }
	public int Wool { get; }   // 0 = white, 1 = black
	public int Tint { get; }   // shade index within the wool color
	public SheepState State { get; private set; }
	public double WalkPhase { get; private set; }
	/// <summary>0 = head up, 1 = head down (eased over 0.25s).</summary>
	public double HeadDown { get; private set; }
	public double Chew { get; private set; }
	/// <summary>Vertical body bob while walking.</summary>
	public double Bob => State == SheepState.Walking ? Math.Abs(Math.Sin(WalkPhase)) * 0.6 : 0;
	/// <summary>Point on the back outline for along in -1..1, in world coordinates.</summary>
	public Point BackTop(double along)
	{
		// An along of -1..1 maps to local -9..3. The back is highest at the middle (-23.5) and 1.5
		// lower at the ends, then raised by Bob.
		var localAlong = -3 + 6 * Math.Clamp(along, -1, 1);
		var lift = -23.5 + 1.5 * Math.Abs(along) - Bob;
		return new Point(X + Direction * localAlong * Scale, GroundY + lift * Scale);
	}
	/// <summary>
	/// Gone is at least 120, so the sheep is well past the screen edge: 120 at Scale 2.4, 150 at
	/// Scale 6.
	/// </summary>
	public bool Finished => Direction > 0 ? X > GameWorld.Width + Gone : X < -Gone;
	double Gone => Math.Max(120, 25 * Scale);
	bool WellOnScreen => X is > 130 and < 1150;

	/// <summary>Nose reach ahead (scaled by sprite scale).</summary>
	const double NoseReach = 20;
	/// <summary>Extra reach of the muzzle beyond the nose.</summary>
	const double MuzzleReach = 3;
	/// <summary>Stride swing amplitude.</summary>
	public const double LegSwing = 3.2;

	public void Update(double dt)
	{
		time += dt;
		// Cleared every update, so it stays true for one update only.
		Bleated = false;
		bleatTimer -= dt;
		if (bleatTimer <= 0)
		{
			// Bleats are rare and calm.
			bleatTimer = 8 + rng.NextDouble() * 14;
			// The timer restarts even off screen, so a bleat that falls off screen is dropped
			// rather than delayed.
			Bleated = OnScreen;
		}

		var targetHead = State == SheepState.Walking ? 0.0 : 1.0;
		// Exponential ease with a 0.25 s time constant, independent of step size.
		HeadDown += (targetHead - HeadDown) * (1 - Math.Exp(-dt / 0.25));

		switch (State)
		{
			case SheepState.Walking:
				// Water is checked before moving, so the sheep stops at the edge instead of
				// stepping in. The 2 adds a small margin past the nose.
				if (WaterAhead(NoseReach * Scale + 2))
				{
					State = SheepState.Drinking;
					stateTimer = 2 + rng.NextDouble() * 2;
					lapTimer = 0.5;
					break;
				}
				X += Direction * Speed * dt;
				// The phase advances π for every 6.4 × Scale units walked, so larger sheep take
				// longer strides.
				WalkPhase += dt * Speed * Math.PI / (6.4 * Scale);
				walkTimer -= dt;
				if (walkTimer <= 0)
				{
					// Stops land mostly on a visible area; the rest just pass.
					if (WellOnScreen && rng.NextDouble() < 0.7)
					{
						State = SheepState.Grazing;
						stateTimer = 2 + rng.NextDouble() * 3;
					}
					else walkTimer = 2 + rng.NextDouble() * 4;
				}
				break;
			case SheepState.Grazing:
				Chew = Math.Sin(time * 7);
				stateTimer -= dt;
				if (stateTimer <= 0)
				{
					State = SheepState.Walking;
					walkTimer = 3 + rng.NextDouble() * 5;
				}
				break;
			case SheepState.Drinking:
				Chew = Math.Sin(time * 8);
				lapTimer -= dt;
				if (lapTimer <= 0)
				{
					lapTimer = 0.5 + rng.NextDouble() * 0.3;
					// The ripple sits at the muzzle on the ground line, a little beyond the point
					// WaterAhead tested.
					pond?.AddRipple(new Point(X + Direction * (NoseReach + MuzzleReach) * Scale, GroundY), 9);
				}
				stateTimer -= dt;
				if (stateTimer <= 0)
				{
					// After drinking the sheep turns away and walks on.
					State = SheepState.Walking;
					// Turning away keeps the next walking step from finding the same water at once
					// and drinking again.
					Direction = -Direction;
					walkTimer = 3 + rng.NextDouble() * 5;
				}
				break;
		}
	}

	bool WaterAhead(double reach) =>
		pond != null && pond.Contains(new Point(X + Direction * reach, GroundY));
}
