/*
 * Background cloud that drifts sideways with the wind and wraps to the far side once it leaves the
 * playfield.
 */
namespace BalanceGame.Game;

internal sealed class Cloud
{
    public Cloud(double x, double y, double scale)
    {
        X = x;
        Y = y;
        Scale = scale;
    }

    public double X { get; private set; }
    public double Y { get; }
    public double Scale { get; }

    public void Update(double dt, double wind)
    {
        // Base drift of 6 plus 30 per unit of wind, scaled so bigger clouds move faster.
        X += (6 + wind * 30) * Scale * dt;
        if (X > GameWorld.Width + 200)
            X -= GameWorld.Width + 400;
        else if (X < -200)
            X += GameWorld.Width + 400;
    }
}
