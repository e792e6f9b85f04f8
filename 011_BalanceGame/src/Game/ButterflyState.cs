namespace BalanceGame.Game;

/// <summary>A butterfly heading for a target, resting on it, or leaving the board.</summary>
internal enum ButterflyState { Flying, Resting, Leaving }
