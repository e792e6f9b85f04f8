using System;
using System.Windows.Media;

namespace BalanceGame.Game
{
    /// A small particle that moves under gravity and drag and fades out.
    internal sealed class Particle
    {
        public double X, Y;
        public double VelocityX, VelocityY;
        public double Life, MaxLife, Size, Gravity;
        public Color Color;

        /// Fade tracks the remaining life directly.
        public double Opacity => Math.Clamp(Life / MaxLife, 0, 1);

        public bool Update(double dt)
        {
            Life -= dt;
            VelocityY += Gravity * dt;
            // Exponential drag, so the damping does not depend on frame rate; gravity is added
            // before it.
            double drag = Math.Exp(-1.5 * dt);
            VelocityX *= drag;
            VelocityY *= drag;
            X += VelocityX * dt;
            Y += VelocityY * dt;
            // False once the life runs out.
            return Life > 0;
        }
    }
}
