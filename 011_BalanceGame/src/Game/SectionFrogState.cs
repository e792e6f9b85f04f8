namespace BalanceGame.Game;

/// <summary>A frog of the pond section.</summary>
internal enum SectionFrogState { Sitting, Leaping, Swimming, Climbing }
