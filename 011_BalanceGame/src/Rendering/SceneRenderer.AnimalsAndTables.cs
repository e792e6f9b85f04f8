using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using BalanceGame.Game;

namespace BalanceGame.Rendering;

/// <summary>
/// Turns a <see cref="GameWorld"/> snapshot into WPF drawing instructions.
/// Brushes, pens and shapes are built once, when the renderer is constructed, and frozen, so
/// they are free to be drawn from any thread.
/// </summary>
internal sealed partial class SceneRenderer
{
    private void DrawGroundAnimals(DrawingContext dc, GameWorld world)
    {
        if (world.Sheep.Count == 0 && world.Butterflies.Count == 0)
        {
            // Nothing else on the ground: skip the gather, keep the output.
            foreach (Bunny bunny in world.Bunnies) DrawBunny(dc, bunny);
            return;
        }

        groundAnimals.Clear();
        // Count is read before Add, so each entry's Order equals its index in the list.
        foreach (Bunny bunny in world.Bunnies) groundAnimals.Add((bunny.GroundY, groundAnimals.Count, bunny));
        foreach (Sheep sheep in world.Sheep) groundAnimals.Add((sheep.GroundY, groundAnimals.Count, sheep));
        // The butterfly's stand-in is its depth on the lot.
        foreach (Butterfly butterfly in world.Butterflies) groundAnimals.Add((butterfly.Depth, groundAnimals.Count, butterfly));

        // List.Sort is not stable. The Order recorded at insertion is what keeps ties in bunny,
        // sheep, butterfly order, so they cannot swap between frames. Smaller values draw first,
        // so an animal higher on screen is painted behind.
        groundAnimals.Sort(BackToFront);

        foreach ((double _, int _, object animal) in groundAnimals)
        {
            switch (animal)
            {
                case Bunny bunny:
                    DrawBunny(dc, bunny);
                    break;
                case Sheep sheep:
                    DrawSheep(dc, sheep);
                    break;
                case Butterfly butterfly:
                    DrawButterfly(dc, butterfly);
                    break;
            }
        }

        // Emptied again so the shared list does not hold the animals between frames.
        groundAnimals.Clear();
    }

    private void DrawBunny(DrawingContext dc, Bunny bunny)
    {
        // The inner array is indexed from tint -2, so Tint must be at least -2.
        BunnyFur fur = bunnyFurs[bunny.Fur][bunny.Tint + 2];
        double scale = bunny.Scale;
        // Shrinks the shadow as the bunny rises. Lift 0 gives 1.0 and Lift 10 gives 0.75; from
        // Lift 20 up it stays at 0.5.
        double size = 1.0 - Math.Min(0.5, bunny.Lift / 40.0);
        // Local: x 0 at the body's centre, y 0 on the ground. Facing right (scale x, then move).
        dc.DrawEllipse(shadow, null, new Point(bunny.X, bunny.GroundY + 1.0), 13.0 * scale * size, 3.0 * scale * size);
        var matrix = Matrix.Identity;
        // Scale comes before Translate, so the position is not multiplied by the scale, and a
        // negative Direction mirrors about the body's centre.
        matrix.Scale(bunny.Direction * scale, scale);
        matrix.Translate(bunny.X, bunny.GroundY - bunny.Lift);
        dc.PushTransform(new MatrixTransform(matrix));
        // The body leans into its own stretch, its nibbling and its hopping.
        dc.PushTransform(new RotateTransform(bunny.Tilt, 0.0, -8.0));

        double stretch = bunny.Stretch;
        double drop = bunny.Sitting ? bunny.Nibble * 1.5 :
                      bunny.Drinking ? 2.0 + bunny.Nibble * 1.5 : 0.0;
        // The head rides forward as the body stretches.
        var head = new Point(9.0 + 2.0 * stretch, -15.0 + drop);
        // The far ear goes first so the body covers its base.
        DrawEar(dc, fur.Dark, null, new Point(head.X - 3.5, head.Y - 4.0), -30.0 - 15.0 * stretch);
        // Haunch, body, back and front paw; the stretch pulls them apart.
        dc.DrawEllipse(fur.Dark, null, new Point(-6.0 - 7.0 * stretch, -1.5 + stretch), 6.5, 2.2);
        dc.DrawEllipse(fur.Main, null, new Point(-2.0, -9.0), 11.0 + 3.0 * stretch, 8.0 - 1.5 * stretch);
        dc.DrawEllipse(fur.Dark, null, new Point(-7.0 - 2.0 * stretch, -7.0), 6.0, 5.5 - stretch);
        dc.DrawEllipse(fur.Dark, null, new Point(7.0 + 5.0 * stretch, -2.0 - stretch), 3.0, 2.0);
        dc.DrawEllipse(bunnyTail, null, new Point(-13.0 - 2.0 * stretch, -11.0), 3.6, 3.6);
        // Head, eye, nose, and the near ear with its pink inside on top.
        dc.DrawEllipse(fur.Main, null, head, 6.2, 5.4);
        dc.DrawEllipse(bunnyEye, null, new Point(head.X + 2.6, head.Y - 1.2), 1.1, 1.1);
        dc.DrawEllipse(bunnyNose, null, new Point(head.X + 6.0, head.Y + 0.8), 1.1, 0.9);
        DrawEar(dc, fur.Main, bunnyInnerEar, new Point(head.X - 2.0, head.Y - 4.0),
            -20.0 - 15.0 * stretch + 14.0 * bunny.EarTwitch);

        dc.Pop();
        dc.Pop();
    }

    // The warmth lost as a channel is added back — a brighter tint runs towards yellow, a shadier one towards blue.
    private static Brush Tinted(string hex, int tint, double step, int warmth)
    {
        // Clamped before the cast, since a double outside 0..255 does not convert to a byte
        // reliably.
        static byte Channel(double v) => (byte)Math.Clamp(Math.Round(v), 0, 255);

        Color c = Hex(hex);
        // Worked example: tint 2, step 0.1 and warmth 8 make k 1.2 and take a further 16 off blue.
        // A negative tint darkens all three channels and adds blue back.
        double k = 1.0 + tint * step;
        return Frozen(new SolidColorBrush(Color.FromRgb(Channel(c.R * k), Channel(c.G * k), Channel(c.B * k - tint * warmth))));
    }

    private void DrawSheep(DrawingContext dc, Sheep sheep)
    {
        double scale = sheep.Scale;
        // Same offset as the bunnies: Tint -2 picks the first shade.
        var (wool, woolEdge) = sheepWool[sheep.Wool][sheep.Tint + 2];
        dc.DrawEllipse(shadow, null, new Point(sheep.X, sheep.GroundY + 1.0), 16.0 * scale, 3.0 * scale);
        // Local: x 0 under the body's centre, y 0 on the ground. Facing right.
        var matrix = Matrix.Identity;
        matrix.Scale(sheep.Direction * scale, scale);
        matrix.Translate(sheep.X, sheep.GroundY);
        dc.PushTransform(new MatrixTransform(matrix));
        double gait = sheep.WalkPhase;
        double sway = Math.Sin(gait) * Sheep.LegSwing; // each leg swings fore and aft
        bool walking = sheep.State == SheepState.Walking;
        // The two diagonal pairs use opposite halves of the cosine, so only one pair is off the
        // ground at a time. A sheep that is not walking keeps all four feet down.
        double liftFar = walking ? 1.6 * Math.Max(0.0, Math.Cos(gait)) : 0.0; // ...and rises off the ground mid-stride
        double liftNear = walking ? 1.6 * Math.Max(0.0, -Math.Cos(gait)) : 0.0;
        dc.DrawLine(sheepLeg, new Point(-8, -6), new Point(-8 + sway, -liftFar)); // far side
        dc.DrawLine(sheepLeg, new Point(-4, -6), new Point(-4 - sway, -liftNear));
        dc.DrawLine(sheepLeg, new Point(6, -6), new Point(6 - sway, -liftNear));
        dc.DrawLine(sheepLeg, new Point(10, -6), new Point(10 + sway, -liftFar)); // near side
        double bob = sheep.Bob;
        // The lower puffs come first in SheepWool, so the upper ones overlap them.
        foreach ((double x, double y, double r, bool lower) in SheepWool)
            dc.DrawEllipse(lower ? woolEdge : wool, null, new Point(x, y - bob), r, r * 0.9);
        dc.DrawEllipse(wool, null, new Point(-15, -13 - bob), 3.0, 3.0);
        // The head dips as the sheep grazes, and the chew moves the chin.
        double dip = sheep.HeadDown;
        var muzzle = new Point(10 + 2 * dip, -15 + 6 * dip - bob);
        // Worked example: at HeadDown 1 with no bob, the muzzle sits at (12, -9) and the chin at
        // (17, -5) plus half the Chew. At HeadDown 0 they sit at (10, -15) and (14, -15).
        var chin = new Point(14 + 3 * dip, -15 + 10 * dip + sheep.Chew * 0.5 * dip - bob);
        dc.DrawEllipse(wool, null, muzzle, 5.0, 4.5);
        // The face turns about the chin as the head dips.
        dc.PushTransform(new RotateTransform(35.0 * dip, chin.X, chin.Y));
        dc.DrawEllipse(sheepFace, null, chin, 4.8, 3.4);
        // A tuft of wool on the head, then the dark ear tipped out from it.
        dc.DrawEllipse(wool, null, new Point(chin.X - 1.5, chin.Y - 2.8), 2.4, 2.0);
        dc.PushTransform(new RotateTransform(-30, chin.X - 2.0, chin.Y - 1.5));
        dc.DrawEllipse(sheepFace, null, new Point(chin.X - 3.5, chin.Y - 1.5), 2.6, 1.1);
        // Undoes the ear's turn only. The next two pops close the face turn and then the body
        // transform.
        dc.Pop();
        dc.DrawEllipse(sheepEye, null, new Point(chin.X + 1.5, chin.Y - 1.0), 0.6, 0.6);
        dc.Pop();
        dc.Pop();
    }

    /// An ear. The base is where it joins the head; the angle tips it from straight up.
    private static void DrawEar(DrawingContext dc, Brush fill, Brush? inner, Point basePoint, double angle)
    {
        dc.PushTransform(new RotateTransform(angle, basePoint.X, basePoint.Y));
        // The ellipse centre is 6 above the base and its half-height is 6.5, so the ear reaches
        // half a unit past its base into the head.
        dc.DrawEllipse(fill, null, new Point(basePoint.X, basePoint.Y - 6.0), 2.6, 6.5);
        if (inner != null) dc.DrawEllipse(inner, null, new Point(basePoint.X + 0.4, basePoint.Y - 6.0), 1.2, 5.0);
        dc.Pop();
    }

    // The meadow flowers, each with its stem; the head sways with time and wind.
    private void DrawFlowers(DrawingContext dc, List<MeadowFlower> flowers, double time, double wind)
    {
        foreach (MeadowFlower flower in flowers)
        {
            var headPos = flower.HeadPosition(time, wind);
            dc.DrawLine(stemPen, flower.StemBase, headPos);
            // A leaf part-way up the stem, on alternating sides.
            var knobCenter = flower.StemBase + (headPos - flower.StemBase) * 0.4;
            // (int) truncates toward zero and C# % keeps the sign, so a negative odd position
            // gives -1, which still counts as odd.
            double side = (int)flower.StemBase.X % 2 == 0 ? 1.0 : -1.0;
            var knobMatrix = Matrix.Identity;
            knobMatrix.Scale(flower.HeadRadius * 0.7, flower.HeadRadius * 0.7);
            // Applied in order: the leaf is scaled, shifted up by 0.6 of the head radius, turned
            // 55 degrees to one side, then moved 40 % of the way up the stem. The shift is turned
            // too, so the leaf stands out from the stem.
            knobMatrix.Translate(0.0, -flower.HeadRadius * 0.6);
            knobMatrix.Rotate(side * 55.0);
            knobMatrix.Translate(knobCenter.X, knobCenter.Y);
            dc.PushTransform(new MatrixTransform(knobMatrix));
            dc.DrawGeometry(stemLeaf, null, LeafShapes.Outlines[5]);
            dc.Pop();
            // Local: the bloom's centre at the origin.
            FlowerLook look = flowerLooks[(int)flower.Kind];
            var matrix = Matrix.Identity;
            matrix.Scale(flower.HeadRadius, flower.HeadRadius * 0.7);
            matrix.Translate(headPos.X, headPos.Y);
            dc.PushTransform(new MatrixTransform(matrix));
            dc.DrawGeometry(look.PetalBrush, null, look.Petals);
            dc.DrawEllipse(look.CentreBrush, null, new Point(0.0, 0.0), look.CentreRadius, look.CentreRadius);
            dc.Pop();
        }
    }

    private void DrawBees(DrawingContext dc, List<Bumblebee> bees, double time)
    {
        foreach (Bumblebee bee in bees)
        {
            // The body's stripes, clipped to its outline.
            Point at = bee.Position;
            // A negative Facing mirrors the bee. There is no scaling.
            dc.PushTransform(new MatrixTransform(new Matrix(bee.Facing, 0.0, 0.0, 1.0, at.X, at.Y)));
            dc.PushClip(beeBody);
            dc.DrawRectangle(beeBlack, null, new Rect(-7, -5, 14, 10));
            dc.DrawRectangle(beeYellow, null, new Rect(1, -5, 3.2, 10));
            dc.DrawRectangle(beeYellow, null, new Rect(-3.5, -5, 2.2, 10));
            dc.DrawRectangle(beeTail, null, new Rect(-7, -5, 2.4, 10));
            // Pops the clip only, so the head and wings are drawn outside it.
            dc.Pop();
            dc.DrawEllipse(beeBlack, null, new Point(7.2, 0.6), 3.2, 3.2);
            // Flying wings beat 35 times per unit of time, and at rest the wing is held at -0.6.
            // Since wing stays within -1..1, the radii never drop below 1.6 and 1.4.
            double wing = bee.Flying ? Math.Sin(time * Math.PI * 2.0 * 35.0) : -0.6;
            dc.DrawEllipse(beeWing, beeWingEdge, new Point(-0.5, -6 - wing * 1.5), 5.0, 2.6 + wing);
            dc.DrawEllipse(beeWing, beeWingEdge, new Point(1.5, -5.5 - wing * 1.2), 4.0, 2.2 + wing * 0.8);
            dc.Pop();
        }
    }

    private void DrawButterfly(DrawingContext dc, Butterfly butterfly)
    {
        // A butterfly the renderer has not met yet gets its look here, once — after that the flutter
        // reads its colors from the ConditionalWeakTable instead of rebuilding a handful of brushes
        // every frame for every butterfly.
        ButterflyLook look = butterflyLooks.GetValue(butterfly, CreateButterflyLook);
        double scale = 1.4 * butterfly.Size;
        var at = butterfly.Position;
        dc.PushTransform(new MatrixTransform(new Matrix(butterfly.Facing * scale, 0.0, 0.0, scale, at.X, at.Y)));
        // The flutter, kept within a full spread either way.
        double pose = Math.Clamp(butterfly.Wing, -1.0, 1.0);
        // The far pair of wings, a little flatter and offset behind the body.
        dc.PushTransform(new MatrixTransform(new Matrix(1.0, 0.0, 0.0, pose * 0.92, -1.2, -0.3)));
        dc.DrawGeometry(look.FarHind, butterflyEdge, butterflyHind);
        dc.DrawGeometry(look.FarFore, butterflyEdge, butterflyFore);
        dc.Pop();
        dc.DrawEllipse(butterflyBody, null, new Point(0.5, 0.8), 5.5, 1.4); // the body
        dc.DrawEllipse(butterflyBody, null, new Point(6.2, 0.2), 1.6, 1.6); // the head
        dc.DrawLine(butterflyAntenna, new Point(6.8, -1.0), new Point(10.0, -6.0));
        dc.DrawLine(butterflyAntenna, new Point(6.2, -1.1), new Point(8.4, -6.4));
        dc.DrawEllipse(butterflyBody, null, new Point(10.0, -6.0), 0.6, 0.6);
        dc.DrawEllipse(butterflyBody, null, new Point(8.4, -6.4), 0.6, 0.6);
        dc.PushTransform(new MatrixTransform(new Matrix(1.0, 0.0, 0.0, pose, 0.0, 0.0)));
        dc.DrawGeometry(look.Hind, butterflyEdge, butterflyHind);
        dc.DrawGeometry(look.Fore, butterflyEdge, butterflyFore);
        dc.DrawGeometry(look.Spot, null, butterflySpot);
        dc.Pop();
        dc.Pop();
    }

    private static ButterflyLook CreateButterflyLook(Butterfly butterfly)
    {
        Brush Wing(double hue, double value) => Frozen(new SolidColorBrush(FromHsv(hue, butterfly.Saturation, value)));
        return new ButterflyLook(
            Wing(butterfly.ForeHue, 0.95), Wing(butterfly.HindHue, 0.88),
            Wing(butterfly.ForeHue, 0.70), Wing(butterfly.HindHue, 0.64),
            Wing(butterfly.SpotHue, 1.0));
    }

    /// The game computes its colors in hue / saturation / brightness; WPF has no such constructor.
    private static Color FromHsv(double hue, double saturation, double value)
    {
        static byte Channel(double v) => (byte)Math.Clamp(Math.Round(v * 255.0), 0.0, 255.0);

        double chroma = value * saturation;
        // Wraps any hue, negative ones included, into [0, 360) before splitting it into six
        // 60-degree sectors. For example, -30 becomes 330, which is sector 5.
        double oct = (hue % 360.0 + 360.0) % 360.0 / 60.0;
        double x = chroma * (1.0 - Math.Abs((oct % 2.0) - 1.0));
        // oct is always below 6, so the default arm only ever takes sector 5.
        var (r, g, b) = (int)oct switch
        {
            0 => (chroma, x, 0.0),
            1 => (x, chroma, 0.0),
            2 => (0.0, chroma, x),
            3 => (0.0, x, chroma),
            4 => (x, 0.0, chroma),
            _ => (chroma, 0.0, x),
        };
        // Worked example: hue 120, saturation 0.5 and value 0.8 give chroma 0.4, sector 2 and x 0.
        // So (0, 0.4, 0) lifted by 0.4 is (0.4, 0.8, 0.4), which is bytes (102, 204, 102).
        double lift = value - chroma;
        return Color.FromRgb(Channel(r + lift), Channel(g + lift), Channel(b + lift));
    }

    private void DrawBirds(DrawingContext dc, GameWorld world)
    {
        foreach (Bird bird in world.Birds)
        {
            BirdLook look = birdLooks[(int)bird.Kind];
            double scale = bird.Scale * look.Size;
            var matrix = Matrix.Identity;
            matrix.Scale(bird.Direction * scale, scale);
            matrix.Translate(bird.X, bird.Y);
            dc.PushTransform(new MatrixTransform(matrix));
            // Kept off zero: a wing seen edge-on would vanish mid-stroke.
            double pose = bird.Wing;
            // An exact zero goes to +0.12, so the magnitude is never under 0.12.
            if (Math.Abs(pose) < 0.12) pose = pose < 0 ? -0.12 : 0.12;
            // The far wing is drawn before the body and opens to 0.8 of the near one, so it stays
            // behind and a little shorter.
            DrawWing(dc, look, pose * 0.8, far: true);
            foreach (BodyPart part in look.Body)
                dc.DrawGeometry(part.Fill, look.Outline, part.Shape);
            DrawWing(dc, look, pose, far: false);
            dc.Pop();
        }
    }

    /// A wing hinged at the body: unfurling it scales the wing out from the shoulder.
    private static void DrawWing(DrawingContext dc, BirdLook look, double pose, bool far)
    {
        var origin = far ? new Point(look.Shoulder.X - 1.5, look.Shoulder.Y) : look.Shoulder;
        // Pushed transforms apply innermost first. The wing is moved to the shoulder, then
        // squashed vertically about that same point, so the shoulder stays put while the tip
        // swings. A negative pose flips the wing below the shoulder.
        dc.PushTransform(new ScaleTransform(1.0, pose, origin.X, origin.Y));
        dc.PushTransform(new TranslateTransform(origin.X, origin.Y));
        dc.DrawGeometry(far ? look.FarWingBrush : look.WingBrush, look.Outline, look.Wing);
        if (look.WingTip is { } tip) dc.DrawGeometry(tip.Fill, null, tip.Shape);
        dc.Pop();
        dc.Pop();
    }

    private static Geometry Petals(int count, double distance, double radiusX, double radiusY)
    {
        // GeometryGroup fills EvenOdd by default, which would punch holes where neighbouring
        // petals overlap. Nonzero fills the overlaps solid.
        var group = new GeometryGroup { FillRule = FillRule.Nonzero };
        for (int i = 0; i < count; i++)
            group.Children.Add(new EllipseGeometry(new Point(distance, 0),
                radiusX, radiusY, new RotateTransform(360.0 * i / count)));
        return Frozen(group);
    }

    private static Brush Solid(string hex) => Frozen(new SolidColorBrush(Hex(hex)));

    private static Geometry Shape(string markup) => Frozen(Geometry.Parse(markup));

    private static BodyPart Part(string markup, string hex) => new(Shape(markup), Solid(hex));

    private static BodyPart Part(Geometry shape, string hex) => new(Frozen(shape), Solid(hex));

    private void DrawZeppelin(DrawingContext dc, Zeppelin z)
    {
        double scale = z.Scale;
        // The turn comes after the mirror, so its sign follows the heading. A positive Pitch
        // raises the nose whichever way the ship faces.
        double pitch = -z.Pitch * z.Direction;
        var matrix = Matrix.Identity;
        matrix.Scale(z.Direction * scale, scale);
        matrix.Rotate(pitch);
        matrix.Translate(z.X, z.Y);
        dc.PushTransform(new MatrixTransform(matrix));
        // The fins go first, so they sit behind the hull.
        dc.DrawGeometry(zeppelinFin, zeppelinEdge, zeppelinTopFin);
        dc.DrawGeometry(zeppelinFin, zeppelinEdge, zeppelinBottomFin);
        dc.DrawGeometry(zeppelinSkin, zeppelinEdge, zeppelinHull);
        // Girders and shine are clipped to the hull outline, and the pop after them lifts the
        // clip.
        dc.PushClip(zeppelinHull);
        // Seven girders, at x = -72, -47, -22, 3, 28, 53 and 78, each leaning by 2.
        for (double x = -72; x <= 80; x += 25)
            dc.DrawLine(zeppelinGirder, new Point(x, -30), new Point(x + 2, 30));
        dc.DrawLine(zeppelinShine, new Point(-70, -15), new Point(60, -16));
        dc.Pop();
        // Drawn after the hull, so this fin sits in front of it.
        dc.DrawGeometry(zeppelinFin, zeppelinEdge, zeppelinSideFin);
        dc.DrawRoundedRectangle(zeppelinGondola, zeppelinEdge, new Rect(-24, 21, 48, 12), 5.0, 5.0);
        // windows along the gondola, and an engine cowling at the stern with its propeller.
        for (int i = 0; i < 5; i++)
            dc.DrawRectangle(zeppelinWindow, null, new Rect(-18 + i * 8, 24, 5, 4));
        dc.DrawEllipse(zeppelinGondola, zeppelinEdge, new Point(-50, 25), 8, 3.5);
        // Abs keeps the blade's half-height between 1.0 and 7.5, never negative.
        double spinning = 6.5 * Math.Abs(Math.Sin(z.Time * 40.0));
        dc.DrawEllipse(zeppelinPropeller, null, new Point(-59, 25), 1.2, 1.0 + spinning);
        // Closes the hull transform before the logo gets its own.
        dc.Pop();
        // The logo is drawn under its own transform, unmirrored, so it never reads backwards.
        ImageSource? logo = z.Near ? privebexLogo32 : privebexLogo24;
        if (logo == null) return;
        var logoMatrix = Matrix.Identity;
        // Same placement as the hull but without Direction in the scale, so the image is never
        // mirrored.
        logoMatrix.Scale(scale, scale);
        logoMatrix.Rotate(pitch);
        logoMatrix.Translate(z.X, z.Y);
        dc.PushTransform(new MatrixTransform(logoMatrix));
        // The hull point at x = 8 lands at -8 once mirrored, so the centre's sign follows
        // Direction to stay on the same spot of the hull.
        var logoCenter = new Point(z.Direction * 8.0, -1);
        dc.DrawEllipse(zeppelinLogoRing, zeppelinLogoEdge, logoCenter, ZeppelinLogoRadius, ZeppelinLogoRadius);
        dc.DrawImage(logo, new Rect(logoCenter.X - 17.0, logoCenter.Y - 17.0,
            ZeppelinLogoSize, ZeppelinLogoSize));
        // The shade goes over the image.
        dc.DrawEllipse(zeppelinLogoShade, null, logoCenter, ZeppelinLogoRadius, ZeppelinLogoRadius);
        dc.Pop();
    }

    // A solid pointing hand, index finger up.
    private static readonly Geometry PointerHand = FrozenGeometry(
        "M 9,3.5 C 9,0.6 15,0.6 15,3.5 L 15,11 L 23.5,11 C 26.5,11 27.5,12.8 27.5,15.5 L 27.5,22 " +
        "C 27.5,27 24,29.5 19,29.5 L 16.5,29.5 C 12,29.5 9.3,28 9,25.2 C 6.2,24 5.8,15.6 9,14 Z");

    private static readonly int[] BarrierSides = { -1, 1 };

    // A note sheet with a folded corner.
    private static readonly Geometry NoteSheet = FrozenGeometry("M -24,-17 Q -4,-19.5 15,-17.6 L 24,-9 L 24,17 Q 0,15 -24,17 Z");
    /// <summary>
    /// The fold shares the sheet's corner points (15,-17.6) and (24,-9).
    /// </summary>
    private static readonly Geometry NoteFold = FrozenGeometry("M 15,-17.6 L 24,-9 L 15,-9 Z");

    // The mountain ranges behind the scene, each in its own shades.
    private static readonly RangeStyle BackRange = new(300, 370, 34, "#B4C6D8", "#A2B5C9", "#F2F6FA", "#D5E0EC");
    private static readonly RangeStyle FrontRange = new(360, 420, 22, "#9DB2C6", "#8AA0B6", "#EEF3F8", "#CBD8E6");

    // The fish's tail.
    private static readonly Geometry FishTail = Shape("M -7.5,0 L -13.5,-4.2 L -12,0 L -13.5,4.2 Z");

    // The puffs of a round crown, each with its layer.
    private static readonly (double X, double Y, double Radius, int Shade)[] RoundCrown =
    {
        (0, -80, 34, 0), (-26, -68, 24, 0), (26, -66, 25, 0),
        (0, -62, 22, 1),
        (-14, -96, 24, 2), (16, -94, 22, 2),
    };

    // A pond snail, and the whorls on its shell.
    private static readonly Geometry PondSnailShape = Shape("M 5,-2 C 6,-9 0,-12 -4,-13 L -12,-17 L -7,-10 C -8,-6 -7,-3 -5,-2 Z");
    private static readonly Geometry PondSnailWhorls = Shape("M -7,-10 Q -3,-11 0,-9 M -9.5,-13.6 Q -6,-14.5 -3.5,-13");

    // How far each finger fans out.
    private static readonly double[] FingerSpread = { -0.6, -0.2, 0.2, 0.6 };

    // A frog's webbed foot.
    private static readonly Geometry FrogFoot = Shape("M 0.6,0 L -5.2,-2.6 L -4.4,-0.9 L -5.6,0 L -4.4,0.9 L -5.2,2.6 Z");

    // The bunnies' three coats, each as a pair of shades.
    private static readonly (string Main, string Dark)[] BunnyFurColors =
    {
        ("#A98C6E", "#8C7257"),
        ("#9C9A94", "#7E7C77"),
        ("#C9AE8A", "#A88E6C"),
    };

    // Sorts the ground animals by their ground line, keeping insertion order on ties.
    private static readonly System.Collections.Generic.IComparer<(double Floor, int Order, object Animal)> BackToFront =
        Comparer<(double Floor, int Order, object Animal)>.Create((a, b) =>
            a.Floor != b.Floor ? a.Floor.CompareTo(b.Floor) : a.Order.CompareTo(b.Order));

    // The sheep's fleece: centre, radius, and whether the puff sits low in the shadier wool.
    private static readonly (double X, double Y, double R, bool Lower)[] SheepWool =
    {
        (-8, -9, 6, true), (2, -9, 7, true), (9, -11, 5, true),
        (-10, -14, 7, false), (-3, -16, 8, false), (5, -15, 7, false),
    };

    // The two fleeces, each as its wool and the shadier wool beneath.
    private static readonly (string Main, string Edge)[] SheepWoolColors =
    {
        ("#F2EFE6", "#DCD6C8"),
        ("#E4E0D8", "#C9C3B6"),
    };

    private readonly partial record struct Blade(double X, double Y, double Height, int Shade);
}
