namespace BalanceGame.Game;

/// <summary>Kinds of water snail.</summary>
internal enum SnailKind { Snail, RamsHorn }
