/*
 * A falling leaf is a small state machine advanced by Update. While Falling, it drifts with a
 * smoothed wind inside an optional lane, swings sideways on a sine and falls faster or slower with
 * that swing. Dissolve and Land switch the state from outside, and Update never does; after
 * either, Update only lowers Fade until Finished. Flutter, spin and resting height are drawn once
 * from the given Random.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace BalanceGame.Game
{
    /// Falling leaves: ambient, physicsless, whole-screen life.
    internal sealed class Leaf
    {
        public const int ShapeCount = 6;

        /// Max sideways speed, px/s, at full wind.
        private const double WindDrift = 45.0;

        private readonly double fallSpeed, flutterAmplitude, flutterFrequency, phase, spin, baseRotation;
        /// <summary>
        /// With no lane given these stay infinite, so the clamp in Update leaves the drift
        /// unbounded.
        /// </summary>
        private readonly double laneLeft = double.NegativeInfinity;
        private readonly double laneRight = double.PositiveInfinity;
        private double baseX;
        private double drift;   // smoothed horizontal speed, px/s
        private double time, landedTime;

        public double Fade { get; private set; } = 1.0;

        public Leaf(
            Random rng, double x, double y, double size, int shape,
            Color color, double fallSpeed, bool note = false,
            (double Left, double Right)? lane = null)
        {
            if (lane is { } range) { laneLeft = range.Left; laneRight = range.Right; }
            baseX = X = x; Y = y; Size = size;
            Shape = shape; Color = color; IsNote = note;
            this.fallSpeed = fallSpeed;

            // Flutter swings 18 to 48 px either side at 1.6 to 3.2 rad/s, and about one leaf in
            // four also spins at up to 120 degrees a second.
            flutterAmplitude = 18 + rng.NextDouble() * 30;
            flutterFrequency = 1.6 + rng.NextDouble() * 1.6;
            phase = rng.NextDouble() * Math.PI * 2;
            spin = rng.NextDouble() < 0.25 ? (rng.NextDouble() * 2 - 1) * 120 : 0;
            baseRotation = rng.NextDouble() * 360;
            // The resting line lies between 606 and 701 px; Update does not read it.
            LandingY = 606 + rng.NextDouble() * 95;
        }

        public double X { get; private set; }
        public double Y { get; private set; }
        public double Size { get; }
        public int Shape { get; }
        public Color Color { get; }
        public bool IsNote { get; }
        public double Rotation { get; private set; }
        public LeafState State { get; private set; } = LeafState.Falling;

        /// Where this leaf comes to rest, scattered along the ground.
        public double LandingY { get; }
        public double HitRadius => Size * 0.36;
        public bool Finished => Fade <= 0;

        public void Dissolve() => State = LeafState.Dissolving;
        public void Land() => State = LeafState.Landed;

        public void Update(double dt, double wind)
        {
            time += dt;
            switch (State)
            {
                case LeafState.Falling:
                    // Exponential approach: the wind eases in over about 1.5 s, so
                    // turning it up starts the leaf drifting rather than jumping to
                    // speed. The drift is kept inside the leaf's lane.
                    drift += (wind * WindDrift - drift) * (1 - Math.Exp(-dt / 1.5));
                    // Only the centre line is clamped, so X can still stray past the lane by the
                    // flutter amplitude.
                    baseX = Math.Clamp(baseX + drift * dt, laneLeft, laneRight);
                    double flutter = Math.Sin(flutterFrequency * time + phase);
                    // The leaf falls at 0.75 to 1.15 times fallSpeed, fastest as the swing passes
                    // its centre.
                    double pace = Math.Abs(Math.Cos(flutterFrequency * time + phase));
                    X = baseX + flutterAmplitude * flutter;
                    Y += fallSpeed * (0.75 + 0.4 * pace) * dt;
                    Rotation = baseRotation + 35 * flutter + spin * time;
                    break;
                case LeafState.Dissolving:
                    Fade -= dt / 0.55;
                    break;
                case LeafState.Landed:
                    landedTime += dt;
                    // A landed leaf rests for 1.2 s and then fades over one second; Fade may go
                    // below zero.
                    if (landedTime > 1.2) Fade -= dt;
                    break;
            }
        }
    }
}
