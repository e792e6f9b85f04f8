/*
 * Exercises the audio voices, the mixer and the engine's master bus by pulling samples straight
 * through ISampleSource.Read, with no sound device involved. Make builds each one-shot voice with
 * a chosen gain. Drain reads a voice until it returns a short block, and Rms reads a fixed stretch
 * of interleaved stereo and measures each channel. Continuous voices are first read for a while
 * and the result thrown away, so their smoothed levels settle before the stretch that is measured.
 * The engine's private master and mixer fields are reached by reflection to see what it has queued
 * and mixed.
 */
using System.Reflection;
using BalanceGame.Audio;
using BalanceGame.Game;

namespace BalanceGame.Audio.Tests;

public class VoiceTests
{
    /// <summary>
    /// Number of floats asked for per read; a source that returns fewer is treated as ended.
    /// </summary>
    private const int Block = 512;

    /// <summary>Every one-shot voice the engine plays, built as AudioEngine builds it.</summary>
    public static TheoryData<string> OneShots => new()
    {
        "thud", "croak", "ribbit", "bleat", "bleat-near", "cricket", "pling", "crackle", "blub",
        "pop", "splash", "fishjump", "chirp-songbird", "chirp-swallow", "chirp-buzzard",
    };

    /// <summary>
    /// An unknown name throws, so a typo in OneShots fails the theory instead of testing nothing.
    /// </summary>
    private static Voice Make(string name, float gain) => name switch
    {
        "thud" => new ThudVoice(1, 0.3f) { Gain = gain },
        "croak" => new CroakVoice(-0.5f, 1) { Gain = gain },
        "ribbit" => new RibbitVoice(0.5f, 1.18f) { Gain = gain },
        "bleat" => new BleatVoice(0, 0.9f, 1) { Gain = gain },
        // A sheep on the section's bank is 2.85 in size.
        "bleat-near" => new BleatVoice(0, 2.85f, 0.5f) { Gain = gain },
        "cricket" => new CricketVoice(0.8f, 2) { Gain = gain },
        "pling" => new PlingVoice(-1) { Gain = gain },
        "crackle" => new CrackleVoice(1) { Gain = gain },
        "blub" => new BlubVoice(0, 0.5f) { Gain = gain },
        "pop" => new PopVoice(0) { Gain = gain },
        "splash" => new SplashVoice(0, 1.5f) { Gain = gain },
        "fishjump" => new FishJumpVoice(0) { Gain = gain },
        "chirp-songbird" => new ChirpVoice(0, BirdKind.Songbird, 1) { Gain = gain },
        "chirp-swallow" => new ChirpVoice(0, BirdKind.Swallow, 2) { Gain = gain },
        "chirp-buzzard" => new ChirpVoice(0, BirdKind.Buzzard, 0.5f) { Gain = gain },
        _ => throw new ArgumentException(name),
    };

    /// <summary>Reads until the first short read; returns all samples and whether it ended within the limit.</summary>
    private static (List<float> samples, bool ended) Drain(ISampleSource source, double maxSeconds = 5)
    {
        var samples = new List<float>();
        var buffer = new float[Block];
        // The limit counts interleaved floats, two per frame, and is checked before each read, so
        // the list can overrun it by up to one block; the default 5 s allows 10 × SampleRate
        // floats.
        while (samples.Count < maxSeconds * SampleRate * 2)
        {
            var read = source.Read(buffer, 0, Block);
            samples.AddRange(buffer.Take(read));
            // Any read of fewer than Block floats, zero included, ends the voice.
            if (read < Block) return (samples, true);
        }
        return (samples, false);
    }

    /// <summary>
    /// Reads frames stereo frames in one call and returns each channel's root mean square, with
    /// even indices as left and odd as right; two frames of (0.5, 0) give left √(0.5 / 2) = 0.5 and
    /// right 0.
    /// </summary>
    private static (double left, double right) Rms(ISampleSource source, int frames)
    {
        var buffer = new float[frames * 2];
        // The source must fill the whole buffer, so a voice that stops early fails here instead of
        // lowering the measured level.
        Assert.Equal(buffer.Length, source.Read(buffer, 0, buffer.Length));
        double l = 0, r = 0;
        for (var i = 0; i < buffer.Length; i += 2) { l += buffer[i] * buffer[i]; r += buffer[i + 1] * buffer[i + 1]; }
        return (Math.Sqrt(l / frames), Math.Sqrt(r / frames));
    }

    [Theory]
    [MemberData(nameof(OneShots))]
    public void OneShotVoiceEndsByItselfWithFiniteSamplesInRange(string name)
    {
        var (samples, ended) = Drain(Make(name, 1));

        Assert.True(ended, $"{name} did not end within 5 s");
        // An even count means every frame has both channels.
        Assert.True(samples.Count > 0 && samples.Count % 2 == 0);
        Assert.All(samples, s => Assert.True(float.IsFinite(s) && s >= -1 && s <= 1, $"{name}: {s}"));
        // The 0.01 peak threshold catches a voice that ends on time but never makes a sound.
        Assert.True(samples.Max(Math.Abs) > 0.01, $"{name} made no sound");
    }

    [Theory]
    [MemberData(nameof(OneShots))]
    public void OneShotVoiceIsSilentAtGainZeroAndStillEnds(string name)
    {
        // At gain zero the voice must still finish, and each sample must be exactly zero, not
        // merely quiet.
        var (samples, ended) = Drain(Make(name, 0));

        Assert.True(ended);
        Assert.All(samples, s => Assert.Equal(0f, s));
    }

    [Fact]
    public void WindGrowsLouderWithStrengthAndNeverEnds()
    {
        var calm = new WindVoice { Strength = 0.1f };
        // The storm's strength has ten times the calm's magnitude. The loudness check adds both
        // channels, so it holds whichever side the sound leans to.
        var storm = new WindVoice { Strength = -1 };
        // One second lets the level smoother settle.
        Rms(calm, SampleRate);
        // Both warm-up readings are discarded.
        Rms(storm, SampleRate);

        var (calmLeft, calmRight) = Rms(calm, SampleRate / 2);
        var (stormLeft, stormRight) = Rms(storm, SampleRate / 2);

        // The storm must be more than three times as loud as the calm wind, summed over both
        // channels.
        Assert.True(stormLeft + stormRight > 3 * (calmLeft + calmRight));
        // Blowing to the left, the wind leans to the left side.
        Assert.True(stormLeft > stormRight);
    }

    [Fact]
    public void SlideFollowsSpeedAndIsPannedToThePosition()
    {
        var slide = new SlideVoice { Speed = 0, Position = 0 };
        var (restLeft, restRight) = Rms(slide, SampleRate / 2);
        // With Speed 0 the slide must be silent, checked to six decimal places.
        Assert.Equal(0, restLeft + restRight, 6);

        slide.Speed = 1;
        slide.Position = 1;
        // After each change of speed or position, half a second is read and discarded so the level
        // reaches its new value before the measured quarter second.
        Rms(slide, SampleRate / 2);
        var (rightEndLeft, rightEndRight) = Rms(slide, SampleRate / 4);
        Assert.True(rightEndRight > 0.01);
        // Panned to position 1, the right channel must be more than five times the left.
        Assert.True(rightEndRight > 5 * rightEndLeft);

        slide.Position = -1;
        Rms(slide, SampleRate / 2);
        var (leftEndLeft, leftEndRight) = Rms(slide, SampleRate / 4);
        Assert.True(leftEndLeft > 5 * leftEndRight);

        slide.Speed = 0.3f;
        Rms(slide, SampleRate / 2);
        var (slowLeft, _) = Rms(slide, SampleRate / 4);
        // At speed 0.3 the left level must fall below 60 % of its level at speed 1, showing that
        // loudness follows speed.
        Assert.True(slowLeft < leftEndLeft * 0.6);
    }

    [Fact]
    public void BuzzSlotFadesOutAtLevelZero()
    {
        var buzz = new BuzzVoice();
        buzz.Set(0, 1, 0, 1);
        Rms(buzz, SampleRate / 2);
        var (humming, _) = Rms(buzz, SampleRate / 4);

        // Only the second argument changes between the two Set calls, from 1 to 0; the full second
        // read after it gives the fade time to finish.
        buzz.Set(0, 0, 0, 1);
        Rms(buzz, SampleRate);
        var (faded, _) = Rms(buzz, SampleRate / 4);

        Assert.True(humming > 0.01);
        // The faded level must be under 1 % of the humming level.
        Assert.True(faded < humming * 0.01);
    }

    /// <summary>A source that plays a fixed number of samples of 0.5 and counts its reads.</summary>
    private sealed class CountedSource(int length) : ISampleSource
    {
        /// <summary>
        /// Samples still to play; once it reaches zero, every read returns zero.
        /// </summary>
        private int left = length;
        public int Reads { get; private set; }

        /// <summary>
        /// The read that crosses the end returns fewer than count, which is how the mixer sees the
        /// source finish.
        /// </summary>
        public int Read(float[] buffer, int offset, int count)
        {
            Reads++;
            var n = Math.Min(count, left);
            Array.Fill(buffer, 0.5f, offset, n);
            left -= n;
            return n;
        }
    }

    [Fact]
    public void MixerAdmitsAVoiceOnTheNextBlockAndDropsItOnceItEnds()
    {
        var mixer = new Mixer();
        var buffer = new float[Block];
        // With nothing queued, the mixer still fills a whole block with silence, so it never
        // signals an end.
        Assert.Equal(Block, mixer.Read(buffer, 0, Block));
        Assert.All(buffer, s => Assert.Equal(0f, s));

        var a = new CountedSource(Block + 100);
        var b = new CountedSource(Block * 10);
        mixer.Add(a);
        mixer.Add(b);
        Assert.Equal(Block, mixer.Read(buffer, 0, Block));
        // Two sources of 0.5 sum to 1, so both voices added before this read are mixed into it.
        Assert.All(buffer, s => Assert.Equal(1f, s));

        // a ends part way through the second block: only its samples are added, then it is dropped.
        Assert.Equal(Block, mixer.Read(buffer, 0, Block));
        // a had 100 floats left, so indices 0 to 99 hold 1 and the rest hold only b's 0.5.
        Assert.Equal(1f, buffer[99]);
        Assert.Equal(0.5f, buffer[100]);
        mixer.Read(buffer, 0, Block);
        // Over three mixer reads a was read only twice, so after its short read it was never asked
        // again, while b was read each time.
        Assert.Equal(2, a.Reads);
        Assert.Equal(3, b.Reads);
        Assert.All(buffer, s => Assert.Equal(0.5f, s));
    }

    [Fact]
    public void MasterBusFadesInFromMutedAndKeepsALoudSumWithinRange()
    {
        using var engine = new AudioEngine();
        var master = (ISampleSource)typeof(AudioEngine).GetField("master", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(engine)!;
        var mixer = (Mixer)typeof(AudioEngine).GetField("mixer", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(engine)!;
        // Twenty sources of 0.5 add up to the sum of 10.
        for (var i = 0; i < 20; i++)
            mixer.Add(new CountedSource(SampleRate * 4));

        // Muted at start: the first block is silent.
        var buffer = new float[Block];
        // The engine starts muted, so this block comes out silent.
        master.Read(buffer, 0, Block);
        Assert.All(buffer, s => Assert.Equal(0f, s));

        engine.Muted = false;
        var samples = new List<float>();
        for (var i = 0; i < 100; i++)
        {
            master.Read(buffer, 0, Block);
            samples.AddRange(buffer);
        }
        // A sum of 10 is soft-clipped into the range; the level ramps up rather than jumping.
        Assert.True(samples.All(s => s >= -1 && s <= 1));
        // A first sample near zero and a last one above 0.99 show the gain ramping up over the 100
        // blocks after unmuting.
        Assert.True(samples[0] < 0.1f);
        Assert.True(samples[^1] > 0.99f);
    }

    [Fact]
    public void EngineWithoutSoundDeviceRunsSilentInsteadOfFailing()
    {
        // This machine has no wave-out device (nor the Windows API), so the player cannot start.
        using var engine = new AudioEngine();
        engine.Muted = false;
        // NaN and infinity are passed on purpose; every call must return without throwing.
        engine.Update(float.NaN, 0.5f, float.PositiveInfinity);
        engine.SetBee(0, 1, 0, float.NaN);
        engine.PlayPop(0);
        engine.PlayChirp(0.2, BirdKind.Swallow, 5);
        engine.PlayCroak(0, 1, ribbit: true);
        engine.PlayBleat(0, 1, 1);
        engine.PlayThud(3, -1);

        // Without a player no one-shot is queued, so nothing piles up in the mixer.
        var mixer = (Mixer)typeof(AudioEngine).GetField("mixer", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(engine)!;
        // Reads the mixer's private pending collection to count what waits to be admitted.
        var pending = (System.Collections.ICollection)typeof(Mixer).GetField("pending", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(mixer)!;
        // Only the four endless voices the constructor queued wait there.
        Assert.Equal(4, pending.Count);
    }
}
