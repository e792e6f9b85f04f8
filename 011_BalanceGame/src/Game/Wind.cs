namespace BalanceGame.Game;

/// <summary>
/// Drives a smooth wind value, in [-1, 1], that periodically picks a new
/// random target and eases toward it.
/// </summary>
sealed class Wind
{
	readonly Random rng;
	double target;
	double baseValue;
	double time;
	/// <summary>
	/// The first new target comes after 2 s. Until then the base is 0 and only gusts blow, at most
	/// about ±0.05.
	/// </summary>
	double timer = 2;

	public Wind(Random rng) => this.rng = rng;

	public double Value { get; private set; }   // current wind
	/// <summary>Accumulated wind distance, used to scroll the background.</summary>
	public double Travel { get; private set; }

	/// <summary>Advances the wind one fixed step; <paramref name="difficulty"/>
	/// (0..1) sets its maximum strength.</summary>
	public void Update(double dt, double difficulty)
	{
		time += dt;
		// A fresh random target every 3-8s: 15% calm, otherwise blowing either way.
		if ((timer -= dt) <= 0)
		{
			timer = 3 + rng.NextDouble() * (8 - 3);
			// Peak target strength is 0.45 at difficulty 0 and 1.0 at difficulty 1.
			var strength = 0.45 + 0.55 * difficulty;
			target = rng.NextDouble() < 0.15 ? 0 : (rng.NextDouble() * 2 - 1) * strength;
		}
		// Slowly chase the target.
		baseValue += (target - baseValue) * (1 - Math.Exp(-dt / 1.4));
		// Small gusts on top of the base value.
		var gust = (0.4 + Math.Abs(baseValue)) * (0.08 * Math.Sin(time * 1.7) + 0.05 * Math.Sin(time * 3.1 + 1.3));
		// Gusts can push past ±1; the clamp holds the range.
		Value = Math.Clamp(baseValue + gust, -1, 1);
		// At full wind, Travel grows by 420 per second.
		Travel += Value * dt * 420;
	}
}
