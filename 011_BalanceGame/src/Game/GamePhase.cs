namespace BalanceGame.Game;

/// <summary>Phase of the balancing game; Ready is the start state, before the first run.</summary>
internal enum GamePhase { Ready, Playing, GameOver }
