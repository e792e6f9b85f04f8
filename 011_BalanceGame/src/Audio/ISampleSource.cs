namespace BalanceGame.Audio;

/// <summary>
/// A source of interleaved stereo float samples at <see cref="Voice.SampleRate"/>.
/// </summary>
internal interface ISampleSource
{
    /// <summary>
    /// Fills up to count samples (left and right interleaved) from offset and returns how many
    /// were written. A read shorter than count means the source has finished.
    /// </summary>
    int Read(float[] buffer, int offset, int count);
}
