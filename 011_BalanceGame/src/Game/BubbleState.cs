namespace BalanceGame.Game;

/// <summary>The bubble rests on the plank, falls after rolling off its end, or has popped.</summary>
internal enum BubbleState { AtTop, Falling, Popped }
