namespace BalanceGame.Game;

/// <summary>What popped the bubble.</summary>
internal enum PopCause { Leaf, Ground }
