using NAudio.Wave;

namespace BalanceGame.Audio;

/// <summary>
/// Plays a sample source on the default output device: 44.1 kHz stereo float through the
/// Windows wave-out API. Throws where there is no device (or no wave-out API at all).
/// </summary>
internal sealed class WaveOutPlayer : IDisposable
{
    private readonly WaveOutEvent output;

    public WaveOutPlayer(ISampleSource source, Action<Exception?> stopped)
    {
        output = new WaveOutEvent { DesiredLatency = 100 };
        try
        {
            output.Init(new Provider(source));
            // Raised when playback ends: on a device error (with its exception) or on Dispose.
            output.PlaybackStopped += (_, e) => stopped(e.Exception);
            output.Play();
        }
        catch
        {
            output.Dispose();
            throw;
        }
    }

    public void Dispose() => output.Dispose();

    private sealed class Provider(ISampleSource source) : ISampleProvider
    {
        public WaveFormat WaveFormat { get; } = WaveFormat.CreateIeeeFloatWaveFormat(Voice.SampleRate, 2);

        public int Read(float[] buffer, int offset, int count) => source.Read(buffer, offset, count);
    }
}
