namespace BalanceGame.Audio;

/// <summary>
/// The weight sliding along the plank: a soft scrape of band-passed noise over a low rumble.
/// Its level follows <see cref="Speed"/> (0 to 1) and it is panned to <see cref="Position"/>
/// (-1 left end to 1 right end). Never finishes; silent while the weight rests.
/// </summary>
internal sealed class SlideVoice : Voice
{
    private readonly FastRandom rng = new(NextSeed());
    private readonly Svf scrape = new();
    private readonly Svf rumble = new();
    private readonly Smoother level = new(0.05f);
    private readonly Smoother pan = new(0.05f);
    private int counter;
    private volatile float speed;
    private volatile float position;

    public float Speed
    {
        get => speed;
        set => speed = value;
    }

    public float Position
    {
        get => position;
        set => position = value;
    }

    protected override bool Render(out float left, out float right)
    {
        var l = level.Next(Math.Clamp(speed, 0, 1));
        var p = pan.Next(Math.Clamp(position, -1, 1));

        // The scrape brightens with speed, from 400 Hz to 1000 Hz.
        if ((counter++ & 63) == 0)
        {
            scrape.Set(400 + 600 * l, 1.2f);
            rumble.Set(90, 0.8f);
        }
        var noise = rng.NextSigned();
        scrape.Process(noise);
        rumble.Process(noise);

        var signal = (scrape.BandNormalized * 0.35f + rumble.Low * 0.5f) * l;
        Pan(signal, p, out left, out right);
        return true;
    }
}
