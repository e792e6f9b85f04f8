namespace BalanceGame.Audio;

/// <summary>
/// One-pole smoother towards a target, sample by sample.
/// </summary>
internal sealed class Smoother(float timeSeconds)
{
    /// <summary>
    /// Exact one-pole coefficient: after timeSeconds the value has covered about 63% of a step. The
    /// value starts at 0.
    /// </summary>
    private readonly float coefficient =
        1 - MathF.Exp(-1 / (timeSeconds * SampleRate));

    public float Next(float target) => value += (target - value) * coefficient;

    private float value;
}
