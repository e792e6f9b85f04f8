using BalanceGame.Game;

namespace BalanceGame.Audio;

/// <summary>
/// The game-side interface to the sound: keeps the continuous voices (wind,
/// weight slide, music and buzz) in the mixer, starts one-shot sound effects,
/// and feeds everything through a master bus to the output device.
/// </summary>
internal sealed class AudioEngine : IDisposable
{
    private readonly MasterBus master;
    private readonly WaveOutPlayer? player;
    /// <summary>
    /// Continuous voices, each built once with a fixed gain and kept for the engine's lifetime.
    /// </summary>
    private readonly WindVoice wind = new() { Gain = WindGain };
    private readonly BuzzVoice buzz = new() { Gain = BuzzGain };
    private readonly SlideVoice slide = new() { Gain = SlideGain };
    private readonly MusicVoice music = new() { Gain = MusicGain };
    private readonly Mixer mixer = new();
    /// <summary>
    /// Read by Play, and cleared by Dispose and by the callback given to WaveOutPlayer. It is
    /// volatile so that a change made on one thread is seen on another.
    /// </summary>
    private volatile bool playing;

    private const float WindGain = 0.9f;
    private const float SlideGain = 0.22f;
    private const float MusicGain = 0.45f;
    private const float PopGain = 0.25f;
    private const float ThudGain = 0.4f;
    private const float BuzzGain = 0.015f;
    private const float ChirpGain = 0.15f;
    private const float FishJumpGain = 0.05f;
    private const float SplashGain = 0.08f;
    private const float CroakGain = 0.045f;
    private const float BleatGain = 0.22f;
    private const float CricketGain = 0.01f;
    private const float BlubGain = 0.012f;
    private const float PlingGain = 0.05f;
    private const float CrackleGain = 0.04f;

    /// <summary>
    /// Mutes the output; the master bus fades the level out and back in.
    /// </summary>
    public bool Muted
    {
        get => master.Muted;
        set => master.Muted = value;
    }

    public AudioEngine()
    {
        // These never finish, so once the mixer admits them on its first block they stay.
        mixer.Add(wind);
        mixer.Add(slide);
        mixer.Add(music);
        mixer.Add(buzz);

        // The bus starts muted with its level at 0. Nothing is heard until Muted is set false, and
        // then it fades in.
        master = new MasterBus(mixer);

        // One-shot sounds are only queued while the output is playing.
        playing = true;

        // Without an output device the game runs on silently.
        try
        {
            // The callback clears playing, after which Play drops every one-shot. playing is set
            // true before this line, so a clear made while the player is being built stands.
            player = new WaveOutPlayer(master, _ => playing = false);
        }
        catch (Exception)
        {
            // Without a player nothing reads the mixer, so one-shots must not be queued.
            playing = false;
            player = null;
        }
    }

    /// <summary>
    /// Current state of the continuous game sounds: the wind and the weight
    /// slide.
    /// </summary>
    public void Update(float windStrength, float weightSpeed, float weightPosition)
    {
        // NaN and infinities become 0 rather than reaching the voices.
        wind.Strength = Finite(windStrength, 0);
        slide.Speed = Finite(weightSpeed, 0);
        slide.Position = Finite(weightPosition, 0);
    }

    /// <summary>
    /// Number of buzz slots that can sound at once.
    /// </summary>
    public static int BeeSlots => BuzzVoice.Slots;

    /// <summary>
    /// One tone per slot; level 0 fades a slot out. Non-finite values fall
    /// back to defaults, since a NaN would stick in the voice's filter.
    /// </summary>
    public void SetBee(int slot, float level, float pan, float pitch) =>
        buzz.Set(slot, Finite(level, 0), Finite(pan, 0), Finite(pitch, 1));

    /// <summary>
    /// Any finite value passes through unchanged; only NaN and ±infinity are replaced.
    /// </summary>
    private static float Finite(float value, float fallback) =>
        float.IsFinite(value) ? value : fallback;

    /// <summary>
    /// A bird call of the given kind, with the pitch clamped to 0.5-2.
    /// </summary>
    public void PlayChirp(double pan, BirdKind kind, double pitch) =>
        Play(new ChirpVoice((float)pan, kind, (float)Math.Clamp(pitch, 0.5, 2)) { Gain = ChirpGain });

    /// <summary>
    /// A frog call: a ribbit or a plain croak, with the pitch clamped to 0.5-2.
    /// </summary>
    public void PlayCroak(double pan, double pitch, bool ribbit)
    {
        // The same clamp applies to both frog calls.
        var scale = (float)Math.Clamp(pitch, 0.5, 2);

        if (ribbit)
            Play(new RibbitVoice((float)pan, scale) { Gain = CroakGain });
        else
            Play(new CroakVoice((float)pan, scale) { Gain = CroakGain });
    }

    /// <summary>
    /// A bleat for an animal of the given size, with the pitch clamped to 0.5-2.
    /// </summary>
    public void PlayBleat(double pan, double size, double pitch) =>
        Play(new BleatVoice((float)pan, (float)size, (float)Math.Clamp(pitch, 0.5, 2))
        {
            Gain = BleatGain,
        });

    /// <summary>
    /// A cricket chirp, with the pitch clamped to 0.5-2.
    /// </summary>
    public void PlayCricket(double pan, double pitch) =>
        Play(new CricketVoice((float)pan, (float)Math.Clamp(pitch, 0.5, 2))
        {
            Gain = CricketGain,
        });

    /// <summary>
    /// The small splash of a fish jumping (see FishJumpVoice).
    /// </summary>
    public void PlayFishJump(double pan) =>
        Play(new FishJumpVoice((float)pan) { Gain = FishJumpGain });

    /// <summary>
    /// A splash in the water, with the size clamped to 0.5-1.5.
    /// </summary>
    public void PlaySplash(double pan, double size) =>
        Play(new SplashVoice((float)pan, (float)Math.Clamp(size, 0.5, 1.5))
        {
            Gain = SplashGain,
        });

    /// <summary>
    /// A short wet pop (see PopVoice).
    /// </summary>
    public void PlayPop(double pan) => Play(new PopVoice((float)pan) { Gain = PopGain });

    /// <summary>
    /// A soft ping (see PlingVoice).
    /// </summary>
    public void PlayPling(double pan) => Play(new PlingVoice((float)pan) { Gain = PlingGain });

    /// <summary>
    /// A stretch of faint crackle (see CrackleVoice).
    /// </summary>
    public void PlayCrackle(double pan) => Play(new CrackleVoice((float)pan) { Gain = CrackleGain });

    /// <summary>
    /// A blub, with the size clamped to 0.5-1.5 (see BlubVoice).
    /// </summary>
    public void PlayBlub(double pan, double size) =>
        Play(new BlubVoice((float)pan, (float)Math.Clamp(size, 0.5, 1.5))
        {
            Gain = BlubGain,
        });

    /// <summary>
    /// A dull thud, with the intensity clamped to 0-1.
    /// </summary>
    public void PlayThud(double intensity, double pan) =>
        Play(new ThudVoice((float)Math.Clamp(intensity, 0, 1), (float)pan)
        {
            Gain = ThudGain,
        });

    /// <summary>
    /// Each call builds a new voice. While not playing, the voice is dropped instead of queued,
    /// since only the output's reads drain the mixer's queue and it would otherwise keep growing.
    /// </summary>
    private void Play(Voice voice)
    {
        if (playing)
            mixer.Add(voice);
    }

    public void Dispose()
    {
        // Cleared first, so no one-shot is queued while or after the player shuts down.
        playing = false;
        player?.Dispose();
    }

    /// <summary>
    /// The last stage before the output device: fades the level towards 0
    /// while muted and towards 1 otherwise, and soft-clips the result.
    /// Starts out muted.
    /// </summary>
    private sealed class MasterBus(ISampleSource source) : ISampleSource
    {
        /// <summary>
        /// Starts at 0, so the first unmuted block fades in instead of starting at full level.
        /// </summary>
        private float volume;
        private volatile bool muted = true;

        public bool Muted
        {
            get => muted;
            set => muted = value;
        }

        public int Read(float[] buffer, int offset, int count)
        {
            var read = source.Read(buffer, offset, count);
            var target = muted ? 0f : 1f;

            for (var i = 0; i < read; i++)
            {
                // Closes 0.05% of the gap per sample, a time constant of about 2000 samples, so
                // muting and unmuting ramp without a click.
                volume += (target - volume) * 0.0005f;
                // tanh keeps every sample inside (-1, 1) however many voices sum up, while quiet
                // signals pass almost unchanged.
                buffer[offset + i] = MathF.Tanh(buffer[offset + i] * volume);
            }

            return read;
        }
    }
}
