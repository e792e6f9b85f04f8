using System.Windows;

namespace BalanceGame.Game;

/// <summary>
/// The seesaw plank: a rigid plate on a hidden pivot above the waterline.
/// Angle, angular velocity and the weight sled along the plank are
/// integrated in the fixed-step simulation.
/// </summary>
sealed class Seesaw
{
	/// <summary>Full plank length (half each side of the pivot).</summary>
	public const double Length = 780;
	/// <summary>Plank thickness.</summary>
	public const double Thickness = 16;
	/// <summary>±17.2 degrees.</summary>
	public const double MaxAngle = 0.3;
	/// <summary>Weight sled footprint (along the plank × across), hung below it.</summary>
	public const double WeightWidth = 66;
	public const double WeightHeight = 44;
	/// <summary>Distance of the sled's chain anchor below the plank surface.</summary>
	public const double WeightHang = 14;
	/// <summary>Weight speed limit along the plank while carried.</summary>
	public const double WeightMaxSpeed = 3500;
	/// <summary>Barrier at each plank end.</summary>
	public const double BarrierWidth = 8;
	public const double BarrierHeight = 62;
	/// <summary>Upright-restoring stiffness per second².</summary>
	const double RestoringStiffness = 9;
	/// <summary>Angular velocity damping per second.</summary>
	const double Damping = 2;
	/// <summary>Angular acceleration per unit of weight torque.</summary>
	const double WeightTorque = 0.0064;
	/// <summary>Angular acceleration per unit of bubble torque.</summary>
	const double BubbleTorque = 0.000225;
	/// <summary>Returned-energy fraction on the angle stops.</summary>
	const double StopRestitution = 0.25;
	/// <summary>Sled target-tracking stiffness and damping while carried.</summary>
	const double DriveStiffness = 450;
	const double DriveDamping = 40;
	/// <summary>Cap on the sled's drive acceleration.</summary>
	const double DriveMaxAcceleration = 30000;
	/// <summary>Friction slowing the sled once it is released.</summary>
	const double RestFriction = 9;

	public Seesaw(Point pivot) => Pivot = pivot;

	/// <summary>Furthest the weight may travel from the pivot.</summary>
	public static double WeightLimit => 345;
	/// <summary>Extent of the weight body across the plank's normal.</summary>
	public static double WeightDepth => WeightHeight;

	/// <summary>Invoked with impact speed (angle/s) on each hard slam into the stop.</summary>
	public event Action<double>? StopHit;

	public Point Pivot { get; }
	/// <summary>Radians, positive = right end down.</summary>
	public double Angle { get; private set; }
	public double AngularVelocity { get; private set; }
	public double WeightPosition { get; private set; }
	public double WeightVelocity { get; private set; }
	/// <summary>Where the player wants the weight.</summary>
	public double WeightTarget { get; set; }
	public bool Dragging { get; set; }
	/// <summary>Unit vector along the plank (+X at angle 0).</summary>
	public Vector Direction => new Vector(Math.Cos(Angle), Math.Sin(Angle));
	/// <summary>Unit normal of the plank face.</summary>
	public Vector Normal => new Vector(-Math.Sin(Angle), Math.Cos(Angle));

	/// <summary>Resets all dynamic state.</summary>
	public void Reset()
	{
		// Dragging is left as it is.
		Angle = AngularVelocity = 0;
		WeightPosition = WeightVelocity = WeightTarget = 0;
	}

	/// <summary>World position from along/across coordinates relative to the current angle.</summary>
	public Point ToWorld(double along, double across) =>
		Pivot + Direction * along + Normal * across;

	/// <summary>Local position (along, across) of a world point.</summary>
	public (double, double) ToLocal(Point p)
	{
		var d = p - Pivot;
		var c = Math.Cos(Angle);
		var s = Math.Sin(Angle);
		// Inverse of ToWorld: projects the offset onto Direction and Normal.
		return (d.X * c + d.Y * s, -d.X * s + d.Y * c);
	}

	/// <summary>World velocity at an offset from the pivot (bodies resting on
	/// the plank follow it while it tilts).</summary>
	public Vector VelocityAt(Point p)
	{
		var d = p - Pivot;
		// Rigid rotation about the pivot: the offset turned a quarter turn, times the angular
		// velocity.
		return new Vector(-d.Y, d.X) * AngularVelocity;
	}

	/// <summary>Advances the plank one fixed step. <paramref name="bubbleOffset"/> is the
	/// signed along-plank position of a water bubble resting on the plank face, which
	/// adds its own torque.</summary>
	public void Update(double dt, double? bubbleOffset)
	{
		// The sled moves first, so this step's torque uses its updated position.
		UpdateWeight(dt);

		var sin = Math.Sin(Angle);
		var cos = Math.Cos(Angle);
		// The sled hangs below the plank, so the depth term acts like a pendulum and adds to the
		// upright restoring. With the weight at the 345 limit, balance is where tan(angle) = 2.208
		// / 9.2816, about 0.234 rad, just inside MaxAngle.
		var accel = WeightTorque * (WeightPosition * cos - WeightDepth * sin)
			- RestoringStiffness * sin - Damping * AngularVelocity;
		if (bubbleOffset is { } o)
		{
			accel += BubbleTorque * (o * cos + 34 * sin);
		}

		// Velocity is updated before the angle uses it (semi-implicit Euler). Swapping these two
		// lines changes the integration.
		AngularVelocity += accel * dt;
		Angle += AngularVelocity * dt;

		if (Math.Abs(Angle) > MaxAngle)
		{
			Angle = Math.Sign(Angle) * MaxAngle;
			// Report the impact speed so listeners can tell a gentle
			// settling touch from a slam into the stop.
			if (Angle * AngularVelocity > 0)
			{
				// This fires on every contact made while still moving into the stop, however slow.
				// A plank already moving away is only clamped.
				StopHit?.Invoke(Math.Abs(AngularVelocity));
				// The plank bounces back with a quarter of its speed: 2 rad/s in becomes 0.5 rad/s
				// out.
				AngularVelocity *= -StopRestitution;
			}
		}
	}

	void UpdateWeight(double dt)
	{
		// While carried, the sled springs toward the target; once released it slows down.
		if (Dragging)
		{
			// Spring-damper toward the target. From 100 units away at rest this gives 45000, which
			// is clamped to 30000.
			var accel = DriveStiffness * (WeightTarget - WeightPosition)
				- DriveDamping * WeightVelocity;
			WeightVelocity += Math.Clamp(accel, -DriveMaxAcceleration, DriveMaxAcceleration) * dt;
		}
		else
		{
			// Decay that doesn't depend on step size: after one second released, the speed is e^-9
			// of what it was, about 0.01%.
			WeightVelocity *= Math.Exp(-RestFriction * dt);
		}
		// The speed cap applies whether the sled is carried or released.
		WeightVelocity = Math.Clamp(WeightVelocity, -WeightMaxSpeed, WeightMaxSpeed);
		WeightPosition += WeightVelocity * dt;
		var limit = WeightLimit;
		if (Math.Abs(WeightPosition) > limit)
		{
			WeightPosition = Math.Sign(WeightPosition) * limit;
			// Only outward speed is cut at the limit, so the sled can still move back toward the
			// pivot.
			if (WeightPosition * WeightVelocity > 0) WeightVelocity = 0;
		}
	}
}
