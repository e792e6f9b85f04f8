using System.Collections.Concurrent;

namespace BalanceGame.Audio;

/// <summary>
/// The summing bus everything in the game is mixed into before it reaches
/// the output device: a concurrent queue of sources waiting to be admitted,
/// picked up at the top of every block rather than per sample, and the
/// sources mixed into the output buffer until they end.
/// </summary>
internal sealed class Mixer : ISampleSource
{
    /// <summary>
    /// Any thread; shows up in the next block.
    /// </summary>
    public void Add(ISampleSource source) => pending.Enqueue(source);

    public int Read(float[] buffer, int offset, int count)
    {
        // Sources are admitted only here, so only the reading thread ever touches the sources
        // list.
        while (pending.TryDequeue(out var source))
            sources.Add(source);

        // The scratch buffer only grows, so it is reallocated only when a larger block arrives.
        if (scratch.Length < count)
            scratch = new float[count];

        // Cleared because every source is added on top.
        Array.Clear(buffer, offset, count);

        // Backwards, so a source that has finished can be removed in place.
        for (var i = sources.Count - 1; i >= 0; i--)
        {
            var read = sources[i].Read(scratch, 0, count);

            for (var j = 0; j < read; j++)
                buffer[offset + j] += scratch[j];

            // A short read marks a source as finished, so a source must fill every block
            // completely until its last one.
            if (read < count)
                sources.RemoveAt(i);
        }

        // Always returns a full block, silent when nothing plays, so the output never ends.
        return count;
    }

    private readonly ConcurrentQueue<ISampleSource> pending = new();
    private readonly List<ISampleSource> sources = [];
    private float[] scratch = [];
}
