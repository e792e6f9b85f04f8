/*
 * Lists six background styles for a table cell layout.
 */
namespace ApplicationLogic.DataTypes.DataObjects.Layouts
{
    public enum TableCellLayoutBackground
    {
        Solid,
        Dots,
        Lines,
        LinesFlipY,
        LinesFlipX,
        LinesFlipXY
    }
}
