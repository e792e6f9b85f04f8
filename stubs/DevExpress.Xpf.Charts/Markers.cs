// Stand-in for the DevExpress WPF Charts 2D marker models (Marker2DModel and its shapes): empty
// types, told apart by their class only.
namespace DevExpress.Xpf.Charts;

public abstract class Marker2DModel { }
public class CircleMarker2DModel : Marker2DModel { }
public class SquareMarker2DModel : Marker2DModel { }
public class DiamondMarker2DModel : Marker2DModel { }
public class TriangleMarker2DModel : Marker2DModel { }
public class InvertedTriangleMarker2DModel : Marker2DModel { }
public class StarMarker2DModel : Marker2DModel { }
public class CrossMarker2DModel : Marker2DModel { }
public class PlusMarker2DModel : Marker2DModel { }
public class RingMarker2DModel : Marker2DModel { }
public class PentagonMarker2DModel : Marker2DModel { }
public class PolygonMarker2DModel : Marker2DModel { }
