namespace BalanceGame.Game;

/// <summary>Kinds of background tree, in the order Tree.PlantBackground draws them (40%, 35%, 25%).</summary>
internal enum TreeKind { Willow, Round, Poplar }
