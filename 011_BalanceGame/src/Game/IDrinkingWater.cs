using System.Windows;

namespace BalanceGame.Game;

/// <summary>Water an animal can walk up to and drink from, leaving ripples.</summary>
internal interface IDrinkingWater
{
    /// <summary>Whether a point lies in the water.</summary>
    bool Contains(Point p);

    void AddRipple(Point at, double maxRadius);
}
