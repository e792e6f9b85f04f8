namespace BalanceGame.Game;

/// <summary>The three kinds of bird crossing the sky (ChirpVoice gives each its call).</summary>
internal enum BirdKind { Songbird, Swallow, Buzzard }
