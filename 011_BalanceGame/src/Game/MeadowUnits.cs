using System;
using System.Windows;
using System.Windows.Threading;

namespace BalanceGame.Game
{
    /// A little cloud of midges hanging over the meadow, drifting between
    /// random points with each midge jittering inside it.
    internal sealed class MidgeSwarm
    {
        private readonly Random rng;
        private readonly double left, right, phase;
        private double targetX;
        /// <summary>
        /// Also the first wait, set to 2 s.
        /// </summary>
        private double refill;   // seconds until the next vacated midge heads back

        public MidgeSwarm(Random rng, double left, double right)
        {
            this.rng = rng;
            this.left = left;
            this.right = right;
            X = targetX = left + rng.NextDouble() * (right - left);
            // Between 6 and 9 midges.
            Size = 6 + rng.Next(4);
            phase = rng.NextDouble() * Math.PI * 2;
            refill = 2;
        }

        public double X { get; private set; }
        public double Y { get; private set; } = 150;
        public int Size { get; }
        public int Members { get; set; }

        /// The swarm holds its number of midges: while one is missing, another
        /// heads back after a staggered two to five seconds.
        public bool Refill(double dt)
        {
            // Members is kept by the caller, which adds a midge each time this returns true.
            if (Members >= Size) return false;
            refill -= dt;
            if (refill > 0) return false;
            refill = 2 + rng.NextDouble() * 3;
            return true;
        }

        public void Update(double dt, double time)
        {
            // Drifts between random points across the width, rather than
            // bobbing on one spot.
            if (Math.Abs(targetX - X) < 5)
                targetX = left + rng.NextDouble() * (right - left);
            // Constant 12 px/s toward the target; Sign is zero once the target is reached exactly.
            X += Math.Sign(targetX - X) * 12 * dt;
            // Y swings between 128 and 168 px, about once every 48 s.
            Y = 148 - 20 * Math.Sin(time * 0.13 + phase);
        }
    }

    internal sealed class Midge
    {
        private readonly double ax, ay, bx, by;
        private readonly double fx1, fx2, fy1, fy2;
        private readonly double px1, px2, py1, py2;

        public Midge(Random rng, MidgeSwarm swarm)
        {
            Swarm = swarm;
            // Each axis sums a slow wide sine and a fast narrow one: up to 35 px across and 20 px
            // up and down from the swarm centre.
            ax = 10 + rng.NextDouble() * 15;
            bx = 4 + rng.NextDouble() * 6;
            ay = 5 + rng.NextDouble() * 9;
            by = 2 + rng.NextDouble() * 4;
            fx1 = 1.2 + rng.NextDouble() * 1.5;
            fx2 = 3 + rng.NextDouble() * 3;
            fy1 = 1.5 + rng.NextDouble() * 2;
            fy2 = 4 + rng.NextDouble() * 3;
            px1 = rng.NextDouble() * Math.PI * 2;
            px2 = rng.NextDouble() * Math.PI * 2;
            py1 = rng.NextDouble() * Math.PI * 2;
            py2 = rng.NextDouble() * Math.PI * 2;
            WingPhase = rng.NextDouble();
        }

        public MidgeSwarm Swarm { get; }
        public Point Position { get; private set; }
        /// Midges flick their wings out of phase, so the swarm flashes.
        public double WingPhase { get; }

        /// <summary>
        /// Computed from time rather than integrated, so the midge follows the swarm without lag.
        /// </summary>
        public void Update(double time) => Position = new Point(
            Swarm.X + ax * Math.Sin(time * fx1 + px1) + bx * Math.Sin(time * fx2 + px2),
            Swarm.Y + ay * Math.Sin(time * fy1 + py1) + by * Math.Sin(time * fy2 + py2));
    }
}
