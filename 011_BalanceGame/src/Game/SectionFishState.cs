namespace BalanceGame.Game;

/// <summary>A fish of the pond section.</summary>
internal enum SectionFishState { Cruising, Hiding, Nibbling, Rising, Jumping, Returning, Fleeing }
