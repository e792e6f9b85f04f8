// Stand-in for the DevExpress WPF Charts palettes (PaletteBase, CustomPalette). The predefined
// DevExpress palettes are not reproduced, so DxPaletteProvider lists none with this stand-in.
using System.Windows.Media;

namespace DevExpress.Xpf.Charts;

public abstract class PaletteBase
{
    public abstract int Count { get; }
    public abstract Color this[int index] { get; }
    public virtual string? PaletteName => null;
}

public class CustomPalette : PaletteBase
{
    public List<Color> Colors { get; } = new();
    public override int Count => Colors.Count;
    public override Color this[int index] => Colors[index];
}
