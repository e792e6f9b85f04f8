namespace lanvaRix.Template.Settings;

/// <summary>
/// Marker shape for scatter (data point) series. <see cref="Default"/> uses the series default symbol.
/// </summary>
public enum SeriesMarkerKind
{
    /// <summary>
    /// Kept first so it equals zero, making unset fields fall back to the series symbol; inserting
    /// members renumbers later ones.
    /// </summary>
    Default,
    Circle,
    Square,
    Diamond,
    Triangle,
    InvertedTriangle,

    /// <summary>Five-point star.</summary>
    Star,
    /// <summary>Plus-sign cross (ECharts <c>path://</c> shape).</summary>
    Cross,
    /// <summary>Small plus sign.</summary>
    Plus,
    /// <summary>Small hollow circle outline.</summary>
    Ring,
    /// <summary>Regular pentagon.</summary>
    Pentagon,
    /// <summary>Convex polygon via <see cref="PolygonSpec"/> vertices (cos/sin).</summary>
    Polygon
}
