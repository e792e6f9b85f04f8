namespace BalanceGame.Game;

/// <summary>A meadow-pond frog: on its pad, hopping in, under water, climbing out.</summary>
internal enum FrogState { Sitting, Diving, Submerged, Emerging }
