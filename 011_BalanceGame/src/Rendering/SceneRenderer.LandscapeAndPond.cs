/*
 * Draws the landscape and pond layers of the scene. Mountain ranges are built once from a random
 * generator into an ordered list of filled polygons. Trees stand on the hill surface at heights
 * cached per tree. The pond shows reeds, bushes, shore, water, wavelets, ripples, lily pads, lotus
 * flowers, frogs and a fish, animated from world time and wind read on each frame.
 * EnsurePondShapes must run before the pond fields it fills (pondWater, pondShore, reeds, bushes,
 * wavelets) are read, and it rebuilds them only when the pond instance changes. Every push onto
 * the DrawingContext is popped again in the same method.
 */
using BalanceGame.Game;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace BalanceGame.Rendering;

internal sealed partial class SceneRenderer
{
    /// <summary>
    /// Walks down one pixel at a time from y = 380 until the point lies inside the hill fill, or
    /// stops at 640 if it never does. For example, a hill top at 452.3 yields 453. That is up to
    /// 260 FillContains calls per column, which is why TreeBaseY caches the result.
    /// </summary>
    private static double SurfaceY(Geometry hill, double x)
    {
        // The surface per column, taken from the hill polygon itself.
        double y = 380;
        while (y < 640 && !hill.FillContains(new Point(x, y))) y += 1;
        return y;
    }

    /// <summary>
    /// Builds an open, unfilled arc on a circle centred at the origin. Because screen y points
    /// down, 90 degrees lies straight below the centre and a clockwise sweep runs toward increasing
    /// angles.
    /// </summary>
    private static Geometry Arc(double radius, double fromDegrees, double toDegrees)
    {
        Point At(double distance, double degrees) =>
            new(distance * Math.Cos(degrees * Math.PI / 180), distance * Math.Sin(degrees * Math.PI / 180));
        var streamGeometry = new StreamGeometry();
        using (var context = streamGeometry.Open())
        {
            context.BeginFigure(At(radius, fromDegrees), false, false);
            // The large-arc flag is set only when the span exceeds 180 degrees, so 0 to 270 draws
            // the long three-quarter arc and not the short way round.
            context.ArcTo(At(radius, toDegrees), new Size(radius, radius), 0, toDegrees - fromDegrees > 180, SweepDirection.Clockwise, true, false);
        }
        return Frozen(streamGeometry);
    }

    /// <summary>
    /// Layers paint in array order without a stroke, so later entries cover earlier ones.
    /// </summary>
    private void DrawMountains(DrawingContext dc)
    {
        foreach (var (shape, fill) in mountains)
        {
            dc.DrawGeometry(fill, null, shape);
        }
    }

    /// <summary>
    /// The result holds the back range's layers followed by the front range's, each made of a body
    /// polygon, then per-peak shading and snow.
    /// </summary>
    private static (Geometry shape, Brush fill)[] BuildMountains(Random rng)
    {
        var layers = new List<(Geometry shape, Brush fill)>();
        AddRange(rng, BackRange, layers);   // far first, the near one on top of it
        AddRange(rng, FrontRange, layers);
        return layers.ToArray();
    }

    /// <summary>
    /// The ridge is a zigzag list: index 0 is a starting valley, odd indices are peaks and even
    /// indices are valleys. Each step moves 70 to 180 px right. Peaks fall between MinPeakY and
    /// MaxPeakY, and each following valley lies 50 to 110 px lower on screen.
    /// </summary>
    private static void AddRange(Random rng, RangeStyle style,
        List<(Geometry shape, Brush fill)> layers)
    {
        var peaks = new List<Point>();
        double x = -60;
        peaks.Add(new Point(x, style.MaxPeakY + 60 + rng.NextDouble() * 40));
        // Each pass adds a peak and then a valley, so the list always has an odd count ending on a
        // valley. Every peak therefore has neighbours on both sides for the loop below, and the
        // ridge runs past x = 1340.
        while (x < 1340)
        {
            x += 70 + rng.NextDouble() * 110;
            double peakY = style.MinPeakY + rng.NextDouble() * (style.MaxPeakY - style.MinPeakY);
            peaks.Add(new Point(x, peakY));
            x += 70 + rng.NextDouble() * 110;
            peaks.Add(new Point(x, peakY + 50 + rng.NextDouble() * 60));
        }

            // Closes the silhouette by dropping from the last and first ridge x down to
            // MountainBaseY.
            var silhouette = new List<Point>(peaks) { new(peaks[^1].X, MountainBaseY), new(peaks[0].X, MountainBaseY) };
                layers.Add((Polygon(silhouette), Solid(style.Body)));


            var shade = Solid(style.Shade);
        var snow = Solid(style.Snow);
        var snowShade = Solid(style.SnowShade);
        // Steps only over the odd indices, so left and right are always the valleys next to the
        // peak.
        for (int i = 1; i + 1 < peaks.Count; i += 2)
        {
            Point left = peaks[i - 1], peak = peaks[i], right = peaks[i + 1];
            // Shade on the left flank, from the peak down to the base.
            Point outer = new(peak.X - (peak.X - left.X) * 0.35, MountainBaseY);
            // The shade runs from the peak to the left valley, straight down to the base, then
            // back to a base point 35% of the way from the peak's x toward the left valley's x, so
            // it widens toward the ground.
            layers.Add((Polygon(new[] { peak, left, new Point(left.X, MountainBaseY), outer }), shade));

            // snowT is 0 for a peak at MaxPeakY, the lowest allowed, and 1 at MinPeakY, the
            // highest, so snow depth scales from 0.6 to 1.4 times SnowDepth. It is capped at 8 px
            // above the shallower valley: with SnowDepth 30 and snowT 0.5 the depth is 30, but a
            // valley only 25 px below the peak caps it at 17.
            double snowT = (style.MaxPeakY - peak.Y) / (style.MaxPeakY - style.MinPeakY);
            double snowDepth = Math.Min(style.SnowDepth * (0.6 + 0.8 * snowT),
                Math.Min(left.Y, right.Y) - peak.Y - 8);
            // Caps thinner than 6 px are skipped, though the flank shading added above still
            // stays.
            if (snowDepth < 6) continue;

            // Moves along each flank by the fraction of its drop that the snow depth covers. With
            // the peak at y 200, the left valley at 300 and a depth of 30, the point is 30% of the
            // way down. The divisor is at least 50, since valleys sit that far below their peak.
            Point leftFace = peak + (left - peak) * (snowDepth / (left.Y - peak.Y));
            Point rightFace = peak + (right - peak) * (snowDepth / (right.Y - peak.Y));
            var lower = new List<Point> { peak, rightFace };
            // Adds four points at fifths of the way from the right face to the left face,
            // alternating 3 to 9 px above and below the snow line. This gives the cap a jagged
            // lower edge, and the polygon closes back at the peak.
            for (int s = 1; s < 5; s++)
            {
                double t = s / 5.0;
                double sx = rightFace.X + (leftFace.X - rightFace.X) * t;
                double sy = peak.Y + snowDepth + (s % 2 == 0 ? -1 : 1) * (3 + rng.NextDouble() * 6);
                lower.Add(new Point(sx, sy));
            }

            lower.Add(leftFace);
            layers.Add((Polygon(lower), snow));

            // Shaded snow on the left face.
            double w = snowDepth / (MountainBaseY - peak.Y);
            // w is the share of the peak-to-base height that the snow covers. Scaling the shade
            // edge by it puts outerEnd where that edge crosses the snow line, so this triangle
            // darkens just the shaded part of the cap.
            Point outerEnd = new(peak.X + (outer.X - peak.X) * w, peak.Y + snowDepth);
            layers.Add((Polygon(new[] { peak, leftFace, outerEnd }), snowShade));
        }
    }

    /// <summary>
    /// Builds a closed, filled figure through the points in order with stroked segments, and
    /// freezes it. It reads points[0], so at least one point is required.
    /// </summary>
    private static Geometry Polygon(IReadOnlyList<Point> points)
    {
        var geometry = new StreamGeometry();
        using (var context = geometry.Open())
        {
            context.BeginFigure(points[0], true, true);
            for (int i = 1; i < points.Count; i++) context.LineTo(points[i], true, true);
        }
        return Frozen(geometry);
    }
    /// <summary>
    /// Draw order sets depth. Bushes and reeds come first, then the shore and the water. The glint,
    /// wavelets, ripples, pads and lotus are clipped to the water outline. Frogs come last,
    /// unclipped, so they can sit on the bank.
    /// </summary>
    private void DrawPond(DrawingContext dc, GameWorld world, Pond pond)
    {
        EnsurePondShapes(pond);
        // EnsurePondShapes has just set pondWater, which makes the null-forgiving access hold.
        var wet = pondWater!;
        double time = world.Time, wind = world.Wind.Value;

        DrawBushes(dc, bushes, time, wind);

        foreach (var reed in reeds)
        {
            // The lean grows with both wind and stem height, plus a ±1.5 px sway with a per-reed
            // phase. For example, wind 0.5 on a 60 px reed leans it about 10.5 px.
            double lean = wind * 0.35 * reed.Height + Math.Sin(time * 1.7 + reed.Phase) * 1.5;
            var tip = new Point(reed.Base.X + lean, reed.Base.Y - reed.Height);
            dc.DrawLine(reedPen, reed.Base, tip);
            if (!reed.HasHead) continue;
            // The head sits at 85% of the stem along the same lean, and it scales against a 45 px
            // reference. A 60 px reed gets radii of about 2.4 by 6.
            var head = new Point(reed.Base.X + lean * 0.85, reed.Base.Y - reed.Height * 0.85);
            double scale = reed.Height / 45;
            dc.DrawEllipse(reedHead, null, head, 1.8 * scale, 4.5 * scale);
        }


        // The sandy rim, shifted down by 2 px.
        dc.PushTransform(new TranslateTransform(0, 2));
        // pondShore is the outline drawn 1.08 times as wide, so after the 2 px shift its rim shows
        // mainly below the water.
        dc.DrawGeometry(shore, null, pondShore!);
        dc.Pop();
        dc.DrawGeometry(water, null, wet);

        // Everything until the matching Pop is clipped to the water outline so the highlights and
        // pads cannot spill onto the shore.
        dc.PushClip(wet);
        dc.DrawEllipse(waterGlint, null, new Point(pond.Center.X, pond.Center.Y - pond.RadiusY * 0.45),
            pond.RadiusX * 0.7, pond.RadiusY * 0.25);
        DrawWavelets(dc, world, pond);
        foreach (var ripple in pond.Ripples)
        {
            dc.PushOpacity(ripple.Opacity);
            dc.DrawEllipse(null, ripplePen, ripple.Position, ripple.Radius, ripple.Radius * 0.35);
            dc.Pop();
        }
        foreach (var pad in pond.LilyPads)
        {
            // Pad position comes from the pond's U/V mapping plus a time-based vertical bob.
            var at = pond.PointAt(pad.U, pad.V);
            at.Y += pad.Bob(time);
            // WPF Matrix calls append, so the steps apply in order. The unit pad is scaled to
            // size, rotated, squashed vertically to 0.42 in screen space for a flat look, and then
            // moved to the pad's position.
            var matrix = Matrix.Identity;
            matrix.Scale(pad.Size, pad.Size);
            matrix.Rotate(pad.Rotation);
            matrix.Scale(1, 0.42);
            matrix.Translate(at.X, at.Y);
            dc.PushTransform(new MatrixTransform(matrix));
            dc.DrawGeometry(padBrush, padEdge, padShape);
            dc.Pop();
            if (pad.HasFlower)
                DrawLotus(dc, new Point(at.X + pad.Size * 0.15, at.Y - 1), pad.FlowerColor);
        }
        dc.Pop();   // Ufer-/Wassermaske

        foreach (var frog in pond.Frogs) DrawFrog(dc, frog);
    }

    /// <summary>
    /// Each blob shifts with the wind in proportion to its height above the bush base, so wind 0.4
    /// at dy = -30 moves it 0.9 px. A shimmer of amplitude 0.4 × (0.3 + |wind|) is added on top.
    /// Blobs are stored sorted by shade, so brighter ones paint over darker ones.
    /// </summary>
    private void DrawBushes(DrawingContext dc, Bush[] list, double time, double wind)
    {
        foreach (var bush in list)
        {
            for (int i = 0; i < bush.Blobs.Length; i++)
            {
                var (dx, dy, r, shade) = bush.Blobs[i];
                double sway = wind * 1.5 * (-dy / 20);
                double shimmer = Math.Sin(time * 2.3 + bush.Phase + i) * 0.4 * (0.3 + Math.Abs(wind));
                dc.DrawEllipse(crownShades[shade], null,
                    new Point(bush.Base.X + dx + sway + shimmer, bush.Base.Y + dy),
                    r, r * 0.85);
            }
        }
    }

    private void DrawFrog(DrawingContext dc, Frog frog)
    {
        if (!frog.Visible) return;
        // Hidden frogs are skipped, and visible ones are drawn 1.1 times their stored size.
        DrawSittingFrog(dc, frog.Position, 1.1 * frog.Size, frog.Facing, frog.Inflation);
    }

    private void DrawSittingFrog(DrawingContext dc, Point at, double scale, int facing, double inflation)
    {
        // The x scale is multiplied by facing, so -1 mirrors the frog about its position. The
        // local figure has its feet near (0, 0) and its head toward +x.
        var matrix = new Matrix(facing * scale, 0, 0, scale, at.X, at.Y);
        dc.PushTransform(new MatrixTransform(matrix));
        dc.DrawEllipse(frogDark, null, new Point(-5, -2), 4.5, 2.5);
        dc.DrawEllipse(frogSkin, null, new Point(0, -4), 7, 4.5);
        dc.DrawEllipse(frogBelly, null, new Point(1, -2.5), 5, 2.2);
        dc.DrawEllipse(frogSkin, null, new Point(5, -7), 4.5, 3.4);
        dc.DrawEllipse(frogDark, null, new Point(6.2, -10.2), 1.5, 1.5);
        dc.DrawEllipse(fishEye, null, new Point(6.6, -10.4), 0.6, 0.6);
        dc.DrawEllipse(frogSkin, null, new Point(4.2, -10), 1.8, 1.8);
        dc.DrawEllipse(fishEye, null, new Point(4.7, -10.2), 0.8, 0.8);
        dc.DrawLine(frogMouth, new Point(8.9, -6.4), new Point(5.2, -5.8));
        dc.DrawEllipse(frogDark, null, new Point(6.2, -1.3), 2, 1.2);
        // The vocal sac appears only above 0.02 inflation. It grows linearly with inflation and
        // sinks slightly as it swells.
        if (inflation > 0.02)
        {
            dc.DrawEllipse(frogSac, frogSacEdge, new Point(6.3, -4.9 + 0.6 * inflation), 4.2 * inflation, 3.4 * inflation);
        }
        dc.Pop();
    }

    private void DrawWavelets(DrawingContext dc, GameWorld world, Pond pond)
    {
        double wind = world.Wind.Value;
        double speed = Math.Abs(wind);
        double opacity = Math.Clamp((speed - 0.08) * 1.3, 0, 0.65);  // fully visible from |wind| ≈ 0.58
        if (opacity <= 0) return;

        double travel = world.Wind.Travel * 0.0006;
        // The visible share of the 40 wavelets grows with wind strength, 0.3 + |wind| capped at 1.
        // At |wind| 0.2, for example, 20 are drawn.
        int count = (int)(wavelets.Length * Math.Min(1, 0.3 + speed));
        double time = world.Time;
        for (int i = 0; i < count; i++)
        {
            var wavelet = wavelets[i];
            // U drifts with the accumulated wind travel at each wavelet's own speed, and the shift
            // by 1, modulo 2 and back wraps it within a span of 2. A wavelet that leaves one side
            // therefore reappears on the other.
            double u = Mod(wavelet.U + 1 + travel * wavelet.Speed, 2) - 1;
            var center = pond.PointAt(u, wavelet.V);
            // Centres that the pond's Contains check rejects are skipped instead of being drawn at
            // the rim.
            if (!pond.Contains(center, 0.08)) continue;
            double twinkle = 0.5 + 0.5 * Math.Sin(time * (2 + wavelet.Speed) + wavelet.Phase);
            double half = wavelet.Length * (0.6 + 0.6 * speed) / 2;           // longer with the wind
            // The crest point moves downwind by 40% of the half-length and 1.4 px up, so the wave
            // leans with the wind. A flat trough line at 80% width sits just below it.
            var peak = new Point(center.X + wind * half * 0.4, center.Y - 1.4);
            dc.PushOpacity(opacity * twinkle);
            dc.DrawLine(crestPen, new Point(center.X - half, center.Y), peak);
            dc.DrawLine(crestPen, peak, new Point(center.X + half, center.Y));
            dc.DrawLine(troughPen, new Point(center.X - half * 0.8, center.Y + 1.2),
                new Point(center.X + half * 0.8, center.Y + 1.2));
            dc.Pop();
        }
    }

    /// <summary>
    /// Five petals are rotated about the flower centre, and the upright 0-degree petal is drawn
    /// last so it lies on top. The centre dot is drawn after all petals.
    /// </summary>
    private void DrawLotus(DrawingContext dc, Point at, Color color)
    {
        var petalBrush = LeafPaint(color).fill;
        foreach (double angle in new[] { -55.0, -28, 28, 55, 0 })
        {
            dc.PushTransform(new RotateTransform(angle, at.X, at.Y));
            dc.DrawEllipse(petalBrush, null, new Point(at.X, at.Y - 3.4), 1.7, 3.4);
            dc.Pop();
        }
        dc.DrawEllipse(lotusCentre, null, new Point(at.X, at.Y - 1.6), 1.4, 1.1);
    }

    // --- Fish --------------------------------------------------------------------------------------

    private void DrawFish(DrawingContext dc, GameWorld world)
    {
        if (world.Pond?.Fish is { } fish)
        {
            // The fish is drawn unflipped with a straight tail, since the tail rotation is 0.
            DrawFishBody(dc, fish.Position, fish.Size, 1, fish.Angle, fish.Body, 0);
        }
    }

    /// <summary>
    /// In local units the body is centred at the origin with the head toward +x, where the eye
    /// sits. A negative flip mirrors it, and the tail rotation pivots at x = -7.5 near the rear of
    /// the body.
    /// </summary>
    private void DrawFishBody(DrawingContext dc, Point at, double size, double flip, double angle,
        Color color, double tailAngle)
    {
        var (body, darker, _) = LeafPaint(color);
        var matrix = Matrix.Identity;
        matrix.Scale(size * flip, size);
        matrix.Rotate(angle);
        matrix.Translate(at.X, at.Y);
        dc.PushTransform(new MatrixTransform(matrix));
        if (tailAngle != 0) dc.PushTransform(new RotateTransform(tailAngle, -7.5, 0));
        dc.DrawGeometry(darker.Brush, null, FishTail);
        if (tailAngle != 0) dc.Pop();
        dc.DrawEllipse(body, null, new Point(0, 0), 9, 3.6);
        dc.DrawEllipse(darker.Brush, null, new Point(0.5, -1.4), 6.5, 1.3);
        dc.DrawEllipse(fishEye, null, new Point(6, -0.8), 0.7, 0.7);
        dc.Pop();
    }
    /// <summary>
    /// For 7 s after HintStart, key help fades in and out, with the underwater variant also naming
    /// the double click. Only after that can the shorter tip show, for 7 s after TipStart, so the
    /// two never overlap.
    /// </summary>
    private void DrawAmbientHint(DrawingContext dc, GameWorld world)
    {
        double idle = world.Time - world.HintStart;
        if (idle <= 7)
        {
            string plea = world.Underwater
                ? "Doppelklick über dem Wasser: Zurück zur Wiese     M: Ton an/aus     B: Zum Spiel     Esc: Schließen"
                : "M: Ton an/aus     B: Zurück zum Spiel     Esc: Schließen";
            dc.PushOpacity(FadeInOut(idle, 7) * 0.9);
            DrawText(dc, plea, 15, 640, 686, 0.5, null, false, true);
            dc.Pop();
            return;
        }

        double hintIdle = world.Time - world.TipStart;
        if (hintIdle > 7) return;
        string hint = world.Underwater
            ? "Doppelklick über dem Wasser: Zurück zur Wiese"
            : "Doppelklick auf den Teich: Blick unter Wasser";
        dc.PushOpacity(FadeInOut(hintIdle, 7) * 0.6);
        DrawText(dc, hint, 14, 640, 688, 0.5, null, false, true);
        dc.Pop();
    }

    private static double FadeInOut(double t, double length)
        => Math.Clamp(t < 1 ? t : t > length - 1.5 ? (length - t) / 1.5 : 1, 0, 1);

    /// <summary>
    /// Runs on every frame but rebuilds only for a different pond instance. It uses an unseeded
    /// Random, so each new pond gets a different layout, and shapesFor is assigned only after all
    /// the fields are filled.
    /// </summary>
    private void EnsurePondShapes(Pond pond)
    {
        if (ReferenceEquals(shapesFor, pond)) return;
        pondWater = Outline(pond, 1);
        pondShore = Outline(pond, 1.08);     // slightly wider: the sandy rim
        var rng = new Random();

        var reedList = new List<Reed>();
        int clumps = 11 + rng.Next(5);
        for (int i = 0; i < clumps; i++)
        {
            // Always at the top (back) shoreline.
            double angle = -Math.PI + (i + 0.5) / clumps * Math.PI + (rng.NextDouble() - 0.5) * 0.15;
            var center = pond.EdgePoint(angle, 1.02);
            int stems = 9 + rng.Next(6);
            for (int s = 0; s < stems; s++)
            {
                var at = new Point(center.X + (rng.NextDouble() - 0.5) * 30, center.Y + (rng.NextDouble() - 0.5) * 5);
                reedList.Add(new Reed(at, 40 + rng.NextDouble() * 30, rng.NextDouble() < 0.45,
                    rng.NextDouble() * Math.PI * 2));
            }
        }
        // Sorting by base y draws lower, nearer stems over higher ones.
        reeds = reedList.OrderBy(r => r.Base.Y).ToArray();

        var bushList = new List<Bush>();
        int numBushes = 6 + rng.Next(3);
        for (int i = 0; i < numBushes; i++)
        {
            // About 30% of the bush slots stay empty, so the count varies below numBushes.
            if (rng.NextDouble() < 0.3) continue;
            // Staggered along the back shore, just beyond the reeds.
            double bushAngle = -Math.PI * (0.83 - 0.66 * (i + 0.5 + (rng.NextDouble() - 0.5) * 0.6) / numBushes);
            var bushAt = pond.EdgePoint(bushAngle, 1.04);
            double width = 30 + rng.NextDouble() * 30, height = 18 + rng.NextDouble() * 12;
            int blobCount = 4 + rng.Next(3);
            var blobs = new (double, double, double, int)[blobCount];
            for (int b = 0; b < blobCount; b++)
            {
                double r = height * (0.35 + rng.NextDouble() * 0.2);
                // The offset lifts each blob by at least 60% of its radius, so blobs sit above the
                // base point.
                double dy = -(r * 0.6 + rng.NextDouble() * height * 0.5);
                int shade = dy < -height * 0.5 ? 2 : rng.Next(2);   // bright from half the height
                blobs[b] = ((rng.NextDouble() - 0.5) * width, dy, r, shade);
            }
            // Sorting by shade puts the brighter blobs last, so they draw on top.
            bushList.Add(new Bush(bushAt, blobs.OrderBy(b => b.Item4).ToArray(), rng.NextDouble() * Math.PI * 2));
        }
        bushes = bushList.OrderBy(b => b.Base.Y).ToArray();

        // Each of the 40 wavelets gets U in [-1, 1), V in [-0.8, 0.8), a phase, a length of 6 to
        // 14 and a speed of 0.6 to 1.4.
        wavelets = Enumerable.Range(0, 40).Select(_ => new Wavelet(
            rng.NextDouble() * 2 - 1, (rng.NextDouble() * 2 - 1) * 0.8,
            rng.NextDouble() * Math.PI * 2, 6 + rng.NextDouble() * 8, 0.6 + rng.NextDouble() * 0.8)).ToArray();
        shapesFor = pond;
    }

    // Smooth closed curve (Catmull-Rom converted into Bézier) through the points at `scale` times
    // the distance from the center.
    private static Geometry Outline(Pond pond, double scale)
    {
        const int n = 24;
        var p = new Point[n];
        // Samples 24 edge points at equal angles.
        for (int i = 0; i < n; i++) p[i] = pond.EdgePoint(i * Math.PI * 2 / n, scale);
        var geometry = new StreamGeometry();
        using (var context = geometry.Open())
        {
            context.BeginFigure(p[0], true, true);
            for (int i = 0; i < n; i++)
            {
                var a = p[(i - 1 + n) % n];
                var b = p[i];
                var c = p[(i + 1) % n];
                var d = p[(i + 2) % n];
                // Control points b + (c − a)/6 and c − (d − b)/6 give each segment the
                // neighbouring points' tangents, so the curve passes through every sample without
                // corners. Indices wrap modulo n, so the last segment returns to p[0].
                context.BezierTo(b + (c - a) / 6, c - (d - b) / 6, c, true, true);
            }
        }
        return Frozen(geometry);
    }

    // --- Lily pads --------------------------------------------------------------------------------

    private static Geometry PadShape()
    {
        // Round with a 30 degree V bite at the east rim.
        Point On(double degrees) => new(Math.Cos(degrees * Math.PI / 180), Math.Sin(degrees * Math.PI / 180));
        var geometry = new StreamGeometry();
        using (var context = geometry.Open())
        {
            // The figure starts at the centre, goes to 15 degrees, then takes a large clockwise
            // arc round to 345 degrees before closing. The 30 degrees left between them form the
            // notch.
            context.BeginFigure(new Point(0, 0), true, true);
            context.LineTo(On(15), true, false);
            context.ArcTo(On(345), new Size(1, 1), 0, true, SweepDirection.Clockwise, true, false);
        }
        return Frozen(geometry);
    }

    // --- Trees ------------------------------------------------------------------------------------

    private void DrawTrees(DrawingContext dc, GameWorld world, bool far)
    {
        if (far) dc.PushOpacity(0.7);   // fakes atmospheric fog
        foreach (var tree in world.Trees)
        {
            // One call draws only the trees whose Far flag matches, so near and far trees form
            // separate passes.
            if (tree.Far != far) continue;
            // Tree drawings use local units with the base at the origin and negative y upward.
            // They are scaled by Size and placed at the tree's x and ground height.
            var matrix = Matrix.Identity;
            matrix.Scale(tree.Size, tree.Size);
            matrix.Translate(tree.X, TreeBaseY(tree));
            dc.PushTransform(new MatrixTransform(matrix));
            switch (tree.Kind)
            {
                case TreeKind.Willow: DrawWillow(dc, tree, world.Time, world.Wind.Value); break;
                case TreeKind.Round: DrawRoundTree(dc, tree, world.Time, world.Wind.Value); break;
                case TreeKind.Poplar: DrawPoplar(dc, tree, world.Time, world.Wind.Value); break;
            }
            dc.Pop();
        }
        if (far) dc.Pop();
    }

    private void DrawWillow(DrawingContext dc, Tree tree, double time, double wind)
    {
        // The whole willow tilts about its base with Sway. Back strands are drawn before the trunk
        // and dome and front strands after them, which puts the crown between the two.
        dc.PushTransform(new RotateTransform(tree.Sway * 2.5, 0, 0));
        DrawWillowStrands(dc, tree, time, wind, behind: true);
        dc.DrawGeometry(bark, null, willowTrunk);

        dc.DrawLine(branchPen, new Point(0, -92), new Point(-26, -116));
        dc.DrawLine(branchPen, new Point(0, -92), new Point(24, -114));
        dc.DrawLine(branchPen, new Point(0, -92), new Point(0, -126));
        dc.DrawEllipse(willowDome, null, new Point(0, -116), 50, 24);
        dc.DrawEllipse(willowDome, null, new Point(-28, -106), 30, 17);
        dc.DrawEllipse(willowDome, null, new Point(28, -106), 30, 17);

        DrawWillowStrands(dc, tree, time, wind, behind: false);
        dc.Pop();
    }

    private void DrawWillowStrands(DrawingContext dc, Tree tree, double time, double wind, bool behind)
    {
        int count = behind ? 14 : 22;
        var pens = behind ? willowBackPens : willowFrontPens;
        for (int i = 0; i < count; i++)
        {
            // Spreads strands over -1 to 1: with 22 front strands, i = 0 gives -1 and i = 21 gives
            // 1. Back strands are offset half a step, and the clamp keeps the last one, 13.5/13 ×
            // 2 − 1 ≈ 1.08, at 1.
            double t = Math.Clamp((i + (behind ? 0.5 : 0)) / (count - 1) * 2 - 1, -1, 1);
            // Attach points lie on the upper half of an ellipse with radii 54 by 22 centred at (0,
            // -108).
            var attach = new Point(t * 54, -108 - 22 * Math.Sqrt(Math.Max(0, 1 - t * t)));
            // Hash of the index and tree phase gives each strand a fixed length of 70 to 95 that
            // stays the same from frame to frame.
            double length = 70 + 25 * Hash(i + (behind ? 100 : 0) + tree.Phase);
            double flutter = Math.Sin(time * (1.4 + 0.3 * (i % 3)) + i * 0.8 + tree.Phase)
                * (2 + 7 * Math.Abs(wind));
            double wave = tree.Sway * 45 + flutter;
            // The tip hangs the strand length below its attach point and is spread 1.3 times
            // outward. The control point sits just outside and below the attach point, so the
            // strand arches out before it falls.
            var tip = new Point(attach.X * 1.3 + wave, attach.Y + length);
            var reach = new Point(attach.X * 1.35 + wave * 0.25, attach.Y + 8);
            var geometry = new StreamGeometry();
            using (var context = geometry.Open())
            {
                context.BeginFigure(attach, false, false);
                context.QuadraticBezierTo(reach, tip, true, true);
            }
            dc.DrawGeometry(null, pens[i % pens.Length], geometry);
        }
    }

    private void DrawRoundTree(DrawingContext dc, Tree tree, double time, double wind)
    {
        dc.PushTransform(new RotateTransform(tree.Sway * 4, 0, 0));
        dc.DrawGeometry(bark, null, roundTrunk);
        for (int i = 0; i < RoundCrown.Length; i++)
        {
            var (cx, cy, r, shade) = RoundCrown[i];
            double sway = Math.Sin(time * 2.1 + i * 1.3 + tree.Phase) * (0.5 + 2 * Math.Abs(wind));
            // Crown blobs lean farther the higher they sit: one at cy = -100 shifts by four times
            // Sway.
            double lean = tree.Sway * 4 * (-cy / 100);
            dc.DrawEllipse(crownShades[shade], null, new Point(cx + sway + lean, cy), r, r * 0.92);
        }
        dc.Pop();
    }

    private void DrawPoplar(DrawingContext dc, Tree tree, double time, double wind)
    {
        dc.PushTransform(new RotateTransform(tree.Sway * 6, 0, 0));
        dc.DrawGeometry(bark, null, poplarTrunk);
        // The crown gets an extra tilt about (0, -40) on top of the trunk's tilt, so it bends more
        // than the trunk.
        dc.PushTransform(new RotateTransform(tree.Sway * 3, 0, -40));
        double flutter = Math.Sin(time * 2.6 + tree.Phase) * (0.5 + 1.5 * Math.Abs(wind));
        dc.DrawEllipse(poplarDark, null, new Point(0, -105), 16, 68);
        dc.DrawEllipse(poplarLight, null, new Point(4 + flutter, -112), 8, 52);
        dc.Pop();
        dc.Pop();
    }

    private double TreeBaseY(Tree tree)
    {
        if (treeBaseY.TryGetValue(tree, out double y)) return y;
        // Sinks the trunk 4 px below the hill surface found at the tree's x, and caches the result
        // because the surface search is slow.
        y = SurfaceY(tree.Far ? farHillsShape : nearHillsShape, tree.X) + 4;
        treeBaseY[tree] = y;
        return y;
    }

    private static double Hash(double value)
    {
        // Scales the sine of the input up and keeps its fractional part, a value in [0, 1) that
        // always comes out the same for the same input.
        double h = Math.Sin(value * 12.9898) * 43758.5453;
        return h - Math.Floor(h);
    }
}
