namespace BalanceGame.Game;

/// <summary>What the diving beetle is doing.</summary>
internal enum BeetleState { Swimming, Breathing, Resting }
