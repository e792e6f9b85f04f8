namespace BalanceGame.Game;

/// <summary>What a water snail is crawling on.</summary>
internal enum SnailTrack { Ground, Stone, Stalk }
