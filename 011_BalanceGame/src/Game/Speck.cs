namespace BalanceGame.Game;

/// <summary>A speck of suspended matter drifting in the pond section's water.</summary>
internal struct Speck
{
    public double X, Y, Size, Phase;
    /// <summary>Index into the renderer's three speck shades.</summary>
    public int Shade;
}
