namespace BalanceGame.Game;

/// <summary>What a sheep is doing.</summary>
internal enum SheepState { Walking, Grazing, Drinking }
