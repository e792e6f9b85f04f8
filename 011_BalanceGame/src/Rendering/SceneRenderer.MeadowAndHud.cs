/*
 * Draws one frame of the game. Draw cross-fades the meadow and the pond section by the world's
 * underwater blend, then adds either the ambient hint or the HUD, and finally the mouse arrow.
 * DrawMeadow paints in back-to-front order, so each later call covers the earlier ones. Leaves,
 * particles and the note share cached leaf paint, and every drawing helper pops exactly the
 * transforms and opacities it pushes. The frozen-brush, pen, geometry, logo and hill helpers at
 * the end build reusable drawing resources.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BalanceGame.Game;

namespace BalanceGame.Rendering;

/// <summary>
/// Draws the game world.
/// </summary>
internal sealed partial class SceneRenderer
{
    public void Draw(DrawingContext dc, GameWorld world, bool muted, double pixelsPerDip, Point? pointer)
    {
        // Stored before any drawing, because DrawText reads this field when it builds each
        // FormattedText.
        this.pixelsPerDip = pixelsPerDip;
        // Without a section the blend is treated as 0, so only the meadow is drawn.
        double underwater = world.Section != null ? world.UnderwaterBlend : 0;
        if (underwater < 1)
        {
            DrawMeadow(dc, world);
        }
        if (underwater > 0)
        {
            // The pond section fades in smoothly over the meadow.
            bool blending = underwater < 1;
            if (blending)
            {
                // Smoothstep of the blend eases the fade in and out. For example, 0.25 gives
                // 0.0625 × 2.5 ≈ 0.16, and 0.5 gives 0.5.
                dc.PushOpacity(underwater * underwater * (3 - 2 * underwater));
            }
            DrawPondSection(dc, world, world.Section);
            // Pops only if the opacity was pushed; an unmatched Pop would undo one of the caller's
            // pushes instead.
            if (blending)
            {
                dc.Pop();
            }
        }

        // The ambient mode shows a hint in place of the score, the panels and the pause text.
        if (world.Ambient)
        {
            DrawAmbientHint(dc, world);
        }
        else
        {
            DrawHud(dc, world, muted);
        }

        // The gameplay cursor is the blob itself, except while paused or gone.
        bool playing = !world.Ambient && world.Phase == GamePhase.Playing && !world.Paused;
        // The arrow is drawn only when a pointer position is known and play is not running, so it
        // sits above everything else in the frame.
        if (pointer is { } at && !playing)
        {
            DrawPointer(dc, at);
        }
    }

    /// <summary>Draws the original mouse arrow at the given position as its tip.</summary>
    private void DrawPointer(DrawingContext dc, Point at)
    {
        // The matrix is applied in order. It rotates by -15° about the tip point (12, 1), which
        // leaves that point where it is, then moves the tip to the origin, scales the arrow, and
        // moves the tip onto the pointer position.
        Matrix transform = Matrix.Identity;
        transform.RotateAt(-15, 12, 1);
        transform.Translate(-12, -1);
        transform.Scale(PointerScale, PointerScale);
        transform.Translate(at.X, at.Y);
        dc.PushTransform(new MatrixTransform(transform));
        dc.DrawGeometry(pointerFill, pointerEdge, PointerHand);
        dc.Pop();
    }

    // -------- Meadow --------

    private void DrawMeadow(DrawingContext dc, GameWorld world)
    {
        // The stand, seesaw, barriers and bubble are left out in ambient mode, so only the scenery
        // remains.
        bool interactive = !world.Ambient;

        DrawBackground(dc, world);

        // Stand, landed leaves, bees and plants stand behind the seesaw,
        // like things on the far side of the water.
        if (interactive)
        {
            DrawStand(dc, world.Seesaw);
        }
        // Landed leaves are drawn first and so lie under the seesaw. The leaves still falling or
        // dissolving are drawn after it and pass in front.
        foreach (Leaf leaf in world.Leaves.Where(l => l.State == LeafState.Landed))
        {
            DrawLeaf(dc, leaf);
        }
        DrawBees(dc, world.Bees, world.Time);
        DrawGroundAnimals(dc, world);
        DrawFish(dc, world);

        if (interactive)
        {
            DrawSeesaw(dc, world.Seesaw);
            DrawBarriers(dc, world);
            DrawBubble(dc, world);
        }
        foreach (Leaf leaf in world.Leaves.Where(l => l.State != LeafState.Landed))
        {
            DrawLeaf(dc, leaf);
        }
        // Particles and wind streaks come last, so they cover every other part of the meadow.
        DrawParticles(dc, world.Particles);
        DrawWindStreaks(dc, world);
    }

    private void DrawBackground(DrawingContext dc, GameWorld world)
    {
        dc.DrawRectangle(sky, null, new Rect(0, 0, W, H));
        // The glow and the sun share a centre, and the smaller sun disc is drawn on top of the
        // glow.
        dc.DrawEllipse(sunGlow, null, new Point(1100, 105), 120, 120);
        dc.DrawEllipse(sun, null, new Point(1100, 105), 40, 40);

        DrawMountains(dc);
        // A far zeppelin is drawn before the clouds and is hidden by them, while a near one is
        // drawn after them and passes in front.
        if (world.Zeppelin is { Near: false } far)
        {
            DrawZeppelin(dc, far);
        }
        DrawClouds(dc, world);
        if (world.Zeppelin is { Near: true } near)
        {
            DrawZeppelin(dc, near);
        }
        DrawBirds(dc, world);

        // Hills and tree rows alternate, so the far trees stand on the far hills and are covered
        // by the near hills.
        dc.DrawGeometry(farHills, null, farHillsShape);
        DrawTrees(dc, world, far: true);
        dc.DrawGeometry(nearHills, null, nearHillsShape);
        DrawTrees(dc, world, far: false);

        if (!world.Ambient)
        {
            DrawWindsock(dc, world.Windsock);
        }

        dc.DrawGeometry(meadow, null, meadowShape);

        // The reeds, ducks and their ripples belong to the pond in the foreground,
        // which must cover them - also grass and flowers that grew under its ice.
        Blade[] blades = this.blades;
        Flower[] flowers = this.flowers;
        int bladeOnBank = 0;
        if (world.Pond is { } pond)
        {
            // The filtered blade and flower arrays are rebuilt only when a different pond object
            // appears. The reference check caches them for as long as the same pond instance stays
            // in the world.
            if (!ReferenceEquals(clearedFor, pond))
            {
                bladesBesidePond = this.blades.Where(b => !pond.Contains(new Point(b.X, b.Y), -0.05)).ToArray();
                flowersBesidePond = this.flowers.Where(f => !pond.Contains(f.Position, -0.1)).ToArray();
                clearedFor = pond;
            }
            blades = bladesBesidePond;
            flowers = flowersBesidePond;

            // Blades above this line are drawn before the pond and stay hidden behind it. For
            // example, a centre Y of 600 and RadiusY of 50 give a line at 580.
            double pondShore = pond.Center.Y - pond.RadiusY * 0.4;
            // The scan stops at the first blade at or below the line. The split is correct only if
            // the blades are sorted by ascending Y.
            while (bladeOnBank < blades.Length && blades[bladeOnBank].Y < pondShore)
            {
                bladeOnBank++;
            }

            DrawGrass(dc, world, blades, 0, bladeOnBank);
            DrawPond(dc, world, pond);
        }
        // With no pond, bladeOnBank stays 0 and this call draws every blade.
        DrawGrass(dc, world, blades, bladeOnBank, blades.Length);

        // These are the renderer's own static flower dots. The world's flowers are drawn
        // afterwards by DrawFlowers, with time and wind.
        foreach (Flower flower in flowers)
        {
            dc.DrawEllipse(flower.Petals, null, flower.Position, 3.5, 3.5);
            dc.DrawEllipse(flowerCentre, null, flower.Position, 1.4, 1.4);
        }
        DrawFlowers(dc, world.Flowers, world.Time, world.Wind.Value);
    }

    private void DrawClouds(DrawingContext dc, GameWorld world)
    {
        foreach (Cloud cloud in world.Clouds)
        {
            // Translating first and scaling second scales the lobe offsets about the cloud's
            // centre. The two pushes need the two pops below.
            dc.PushTransform(new TranslateTransform(cloud.X, cloud.Y));
            dc.PushTransform(new ScaleTransform(cloud.Scale, cloud.Scale));
            dc.DrawEllipse(this.cloud, null, new Point(0, 0), 60, 26);
            dc.DrawEllipse(this.cloud, null, new Point(-45, 8), 40, 20);
            dc.DrawEllipse(this.cloud, null, new Point(45, 8), 44, 20);
            dc.DrawEllipse(this.cloud, null, new Point(10, -16), 38, 22);
            dc.Pop();
            dc.Pop();
        }
    }

    private void DrawGrass(DrawingContext dc, GameWorld world, Blade[] grass, int from, int to)
    {
        double wind = world.Wind.Value;
        for (int i = from; i < to; i++)
        {
            Blade blade = grass[i];
            // The sway follows the wind plus a sine wave that is phase-shifted by X, and it grows
            // with the blade's height. For example, wind 0.5 and height 20 give a bend of 8 ± 3.6.
            double bend = (wind * 0.8 + 0.18 * Math.Sin(world.Time * 2.2 + blade.X * 0.045)) * blade.Height;
            // Strong wind in either direction flattens the blades by up to 15 %. Wind 0.5 shortens
            // a 20-tall blade to 18.5.
            double height = blade.Height * (1 - 0.15 * Math.Abs(wind));
            dc.DrawLine(grassPens[blade.Shade], new Point(blade.X, blade.Y), new Point(blade.X + bend, blade.Y - height));
        }
    }

    /// <summary>Two legs and a crossbar beneath the pivot; drawn behind the seesaw.</summary>
    private void DrawStand(DrawingContext dc, Seesaw seesaw)
    {
        // The shadow and the legs use fixed ground heights and do not move with the beam's angle.
        Point pivot = seesaw.Pivot;
        dc.DrawEllipse(shadow, null, new Point(pivot.X, 614), 120, 9);
        dc.DrawLine(legPen, pivot, new Point(pivot.X - 62, FootY));
        dc.DrawLine(legPen, pivot, new Point(pivot.X + 62, FootY));
        dc.DrawLine(crossbarPen, new Point(pivot.X - 40, 545), new Point(pivot.X + 40, 545));
    }

    private void DrawSeesaw(DrawingContext dc, Seesaw s)
    {
        Point p = s.Pivot;
        const double halfLength = 390;    // distance from pivot to the ends of the beam
        const double thickness = Seesaw.Thickness;

        // The angle is stored in radians, and RotateTransform expects degrees. Everything until
        // the Pop is drawn as if the beam were level and is then turned about the pivot.
        dc.PushTransform(new RotateTransform(s.Angle * 180 / Math.PI, p.X, p.Y));

        // Supports: the beam hangs on bolts.
        double beamBottom = p.Y + thickness / 2;
        // The rail hangs a fixed 6 below the beam, and the weight's hangers start from it.
        double bar = beamBottom + 6;
        dc.DrawLine(hangerPen, new Point(p.X - halfLength + 14, beamBottom), new Point(p.X - halfLength + 14, bar));
        dc.DrawLine(hangerPen, new Point(p.X + halfLength - 14, beamBottom), new Point(p.X + halfLength - 14, bar));
        dc.DrawLine(railPen, new Point(p.X - halfLength + 12, bar), new Point(p.X + halfLength - 12, bar));

        // Weight: a metal block with the PRIVEBEX logo, hanging below the moving bar.
        double weightX = p.X + s.WeightPosition;
        double blockTop = p.Y + thickness / 2 + 14;
        dc.DrawLine(hangerPen, new Point(weightX - 18, bar), new Point(weightX - 12, blockTop + 2));
        dc.DrawLine(hangerPen, new Point(weightX + 18, bar), new Point(weightX + 12, blockTop + 2));
        dc.DrawEllipse(bolt, darkPen, new Point(weightX - 18, bar), 4.5, 4.5);
        dc.DrawEllipse(bolt, darkPen, new Point(weightX + 18, bar), 4.5, 4.5);
        dc.DrawRoundedRectangle(metal, darkPen, new Rect(weightX - 33, blockTop, Seesaw.WeightWidth, Seesaw.WeightHeight), 6, 6);
        const int logoSize = 32;
        // If the logo failed to load, the block shows a text label instead.
        if (privebexLogo32 is not null)
        {
            dc.DrawImage(privebexLogo32, new Rect(weightX - logoSize / 2, blockTop + 22 - logoSize / 2, logoSize, logoSize));
        }
        else
        {
            DrawText(dc, "5 kg", 13, weightX, blockTop + 22 - 9, 0.5);
        }

        // Beam: wood with grain lines.
        dc.DrawRoundedRectangle(wood, woodEdge, new Rect(p.X - halfLength, p.Y - thickness / 2, halfLength * 2, thickness), 4, 4);
        dc.DrawLine(grainPen, new Point(p.X - halfLength + 20, p.Y - 2), new Point(p.X - 60, p.Y - 2));
        dc.DrawLine(grainPen, new Point(p.X + 30, p.Y + 3), new Point(p.X + halfLength - 40, p.Y + 3));
        dc.DrawLine(grainPen, new Point(p.X - 180, p.Y + 4), new Point(p.X + 10, p.Y + 4));
        dc.DrawEllipse(bolt, darkPen, p, 7, 7);

        // This undoes the beam rotation pushed above.
        dc.Pop();
    }

    private void DrawBubble(DrawingContext dc, GameWorld world)
    {
        Bubble b = world.Bubble;
        // A popped bubble draws only the splash further down.
        if (b.State != BubbleState.Popped)
        {
            Point p = b.Position;
            // The wobble squashes and stretches the bubble by up to 3.5 %, in opposite directions
            // on the two axes, and it oscillates with the bubble's age.
            double wobble = 0.035 * Math.Sin(b.Age * 7.3);
            // While resting on the beam, the bubble scales about its contact point, which is one
            // radius along the beam normal, so it stays on the surface as it wobbles.
            Point baseAt = b.State == BubbleState.AtTop
                ? p + world.Seesaw.Normal * Bubble.Radius : p;

            // The flat contact shadow is turned to match the beam's tilt.
            if (b.State == BubbleState.AtTop)
            {
                dc.PushTransform(new RotateTransform(
                    world.Seesaw.Angle * 180 / Math.PI, baseAt.X, baseAt.Y));
                dc.DrawEllipse(bubbleShadow, null, baseAt, Bubble.Radius * 0.6, 2.5);
                dc.Pop();
            }

            // The shield check is made once and used for both the halo and the extra swirls.
            bool shield = ShieldShown(world);
            if (shield)
            {
                // A soft halo behind everything.
                dc.PushOpacity(ShieldPulse(world));
                dc.DrawEllipse(shieldGlow, null, p, Bubble.Radius * 1.7, Bubble.Radius * 1.7);
                dc.Pop();
            }

            // Shimmering gel body with its characteristic thick sharp rim...
            dc.PushTransform(new ScaleTransform(1 + wobble, 1 - wobble, baseAt.X, baseAt.Y));
            dc.DrawEllipse(bubbleBody, bubbleRim, p, Bubble.Radius, Bubble.Radius);
            // ...the ground reflected in its lower part...
            dc.PushOpacityMask(bubbleRimMask);
            dc.DrawEllipse(bubbleGroundReflection, null, p, Bubble.Radius, Bubble.Radius);
            dc.Pop();
            // ...a subtle second edge inside it.
            dc.DrawEllipse(null, bubbleInnerRim, p, Bubble.Radius - 1.6, Bubble.Radius - 1.6);

            // Slowly drifting iridescent film: full bands, not just threads.
            dc.PushTransform(new TranslateTransform(p.X, p.Y));
            dc.PushTransform(new RotateTransform(b.FilmAngle * 180 / Math.PI));
            dc.DrawGeometry(null, swirlPenA, swirlA);
            dc.DrawGeometry(null, swirlPenB, swirlB);
            if (shield)
            {
                // While shielded, the extra swirls spin at 120° per second on top of the film's
                // own angle.
                dc.PushTransform(new RotateTransform(world.Time * 120));
                dc.DrawGeometry(null, shieldSwirl, swirlA);
                dc.DrawGeometry(null, shieldSwirl, swirlB);
                dc.Pop();
            }
            dc.Pop();
            dc.Pop();

            Point highlightAt = new(p.X - Bubble.Radius * 0.38, p.Y - Bubble.Radius * 0.42);
            dc.PushTransform(new RotateTransform(-35, highlightAt.X, highlightAt.Y));
            dc.DrawEllipse(highlight, null, highlightAt, Bubble.Radius * 0.24, Bubble.Radius * 0.13);
            dc.Pop();
            dc.DrawEllipse(highlightSmall, null,
                           new Point(p.X + Bubble.Radius * 0.45, p.Y + Bubble.Radius * 0.4),
                           Bubble.Radius * 0.07, Bubble.Radius * 0.07);
            dc.Pop();

            // The countdown arc uses Shielded and not ShieldShown, so it stays visible while the
            // rest of the shield blinks.
            if (world.Shielded)
            {
                // Shrinking shine around the bubble during the shield.
                double arc = Math.Min(359.9, 360 * world.ShieldLeft);
                dc.PushTransform(new TranslateTransform(p.X, p.Y));
                dc.DrawGeometry(null, shieldArc,
                                Arc(Bubble.Radius + 7, -90, -90 + arc));
                dc.Pop();
            }
        }

        // The splash of popping, fading away.
        if (world.Phase == GamePhase.GameOver)
        {
            // The splash lasts 0.35 s after PopTime. At 0.175 s, t is 0.5, the opacity is 0.5 and
            // the ring's radius is 1.45 times the bubble's radius.
            double t = (world.Time - world.PopTime) / 0.35;
            if (t < 1)
            {
                dc.PushOpacity(1 - t);
                dc.DrawEllipse(null, popRing, world.PopPosition, Bubble.Radius * (1 + t * 0.9), Bubble.Radius * (1 + t * 0.9));
                dc.Pop();
            }
        }
    }

    private void DrawLeaf(DrawingContext dc, Leaf leaf)
    {
        if (leaf.IsNote)
        {
            DrawNote(dc, leaf);
            return;
        }

        (Brush fill, Pen vein, Pen rim) = LeafPaint(leaf.Color);
        // Size is halved to scale the unit leaf shape. A dissolving leaf grows by up to 40 % as
        // Fade drops from 1 to 0.
        double scale = leaf.Size / 2 * (leaf.State == LeafState.Dissolving ? 1 + (1 - leaf.Fade) * 0.4 : 1);

        Matrix transform = Matrix.Identity;
        transform.Scale(scale, scale);
        transform.Rotate(leaf.Rotation);
        if (leaf.State == LeafState.Landed)
        {
            // The flattening comes after the rotation, so it squashes the leaf vertically on
            // screen, as if it were lying on the ground.
            transform.Scale(1, 0.45);
        }
        transform.Translate(leaf.X, leaf.Y);

        // Fade is clamped because PushOpacity expects a value from 0 to 1.
        dc.PushOpacity(Math.Clamp(leaf.Fade, 0, 1));
        dc.PushTransform(new MatrixTransform(transform));
        // Shape is used as an index into both LeafShapes tables, so it has to be valid for both.
        dc.DrawGeometry(fill, rim, LeafShapes.Outlines[leaf.Shape]);
        dc.DrawGeometry(null, vein, LeafShapes.Veins[leaf.Shape]);
        dc.Pop();
        dc.Pop();
    }

    // -------- Shield and barriers --------

    /// <summary>The shield is on and, while it blinks out, in a visible phase.</summary>
    private static bool ShieldShown(GameWorld world) =>
        world.Shielded && (world.ShieldTime > 3
                           || (int)(world.ShieldTime * 6) % 2 == 0);

    /// <summary>Brightness of the shield's halo and glow, pulsing gently.</summary>
    private static double ShieldPulse(GameWorld world) =>
        0.55 + 0.25 * Math.Sin(world.Time * 4);

    /// <summary>Protective vertical bars standing on both ends of the beam during a shield, with a glow on each tip.</summary>
    private void DrawBarriers(DrawingContext dc, GameWorld world)
    {
        if (!ShieldShown(world))
        {
            return;
        }

        Seesaw s = world.Seesaw;
        Point p = s.Pivot;
        const double halfLength = 390;    // distance from pivot to the ends of the beam

        // The barriers use the same pivot rotation as the beam, so they stand upright on its ends
        // at any tilt.
        dc.PushTransform(new RotateTransform(s.Angle * 180 / Math.PI, p.X, p.Y));
        double beamTop = p.Y - 8;
        double barTop = beamTop - 31;
        foreach (int side in BarrierSides)
        {
            // Each entry of BarrierSides multiplies the offset from the pivot, which chooses the
            // beam end.
            double x = p.X + side * (halfLength - 4);
            dc.PushOpacity(ShieldPulse(world));
            dc.DrawEllipse(barrierGlow, null, new Point(x, barTop), 16, 43);
            dc.Pop();
            dc.DrawRoundedRectangle(barrierFill, barrierEdge,
                                    new Rect(x - 4, beamTop - Seesaw.BarrierHeight, Seesaw.BarrierWidth, Seesaw.BarrierHeight), 4, 4);
        }
        dc.Pop();
    }

    // -------- Secret note --------

    private void DrawNote(DrawingContext dc, Leaf note)
    {
        // The note uses the same dissolve growth and landed flattening as a leaf, but its sheet is
        // drawn at a fixed size.
        double scale = note.State == LeafState.Dissolving ? 1 + (1 - note.Fade) * 0.4 : 1;
        Matrix transform = Matrix.Identity;
        transform.Scale(scale, scale);
        transform.Rotate(note.Rotation);
        if (note.State == LeafState.Landed)
        {
            transform.Scale(1, 0.45);
        }
        transform.Translate(note.X, note.Y);

        dc.PushOpacity(Math.Clamp(note.Fade, 0, 1));
        // The sheet helper pushes and pops its own transform, so only the opacity is popped here.
        DrawNoteSheet(dc, transform);
        dc.Pop();
    }

    /// <summary>The note sheet with its fold and logo.</summary>
    private void DrawNoteSheet(DrawingContext dc, Matrix transform)
    {
        // The caller's matrix places the sheet. The ready panel passes its own matrix to show a
        // still note.
        dc.PushTransform(new MatrixTransform(transform));
        dc.DrawGeometry(notePaper, noteEdge, NoteSheet);
        dc.DrawGeometry(noteFold, noteEdge, NoteFold);
        if (privebexLogo24 is not null)
        {
            dc.DrawImage(privebexLogo24, new Rect(-9, -9, 18, 18));
        }
        dc.Pop();
    }

    // -------- Particles and wind --------

    private void DrawParticles(DrawingContext dc, List<Particle> particles)
    {
        foreach (Particle p in particles)
        {
            dc.PushOpacity(p.Opacity);
            // Particles reuse the cached leaf fill for their colour.
            dc.DrawEllipse(LeafPaint(p.Color).fill, null, new Point(p.X, p.Y), p.Size, p.Size);
            dc.Pop();
        }
    }

    /// <summary>Short streaks flying with the wind above the ground.</summary>
    private void DrawWindStreaks(DrawingContext dc, GameWorld world)
    {
        Wind wind = world.Wind;
        double strength = Math.Abs(wind.Value);
        // Wind strength of 0.2 or less draws nothing. Above that, opacity rises to a cap of 0.45,
        // which is reached at 0.7. For example, 0.5 gives 0.27.
        double alpha = Math.Clamp((strength - 0.2) * 0.9, 0, 0.45);
        if (alpha <= 0)
        {
            return;
        }
        double direction = Math.Sign(wind.Value);
        // Streaks lengthen with strength, from 30 at calm up to 100 at strength 1. For example,
        // 0.5 gives 65.
        double length = 30 + 70 * strength;

        dc.PushOpacity(alpha);
        for (int i = 0; i < streaks.Length; i++)
        {
            Streak s = streaks[i];
            const double span = 1580;
            // Travel times speed wraps each streak around a 1580-wide loop. Subtracting 150 lets
            // it enter and leave off screen, between -150 and 1430.
            double x = Mod(s.Offset * span + wind.Travel * s.Speed, span) - 150;
            double y = s.Y + 6 * Math.Sin(world.Time * 1.3 + i);
            // The tail trails opposite to the wind's sign, so the streak seems to fly downwind.
            dc.DrawLine(streakPen, new Point(x, y), new Point(x - direction * length, y - 2));
        }
        dc.Pop();
    }

    /// <summary>A windsock on a post beyond the right end; drawn behind the meadow.</summary>
    private void DrawWindsock(DrawingContext dc, Windsock sock)
    {
        Matrix transform = Matrix.Identity;
        // Everything inside this transform is drawn in sock units. The post length is divided by
        // SockScale so that it still spans SockPostLength on screen.
        transform.Scale(SockScale, SockScale);
        transform.Translate(sockPostTop.X, sockPostTop.Y);
        dc.PushTransform(new MatrixTransform(transform));

        Point top = new(0, 0);
        dc.DrawRoundedRectangle(post, null, new Rect(-4, 0, 8, SockPostLength / SockScale), 2, 2);

        // The bag: a chain from the mast towards the flying end, slimmer towards it.
        Point[] nodes = new Point[Windsock.Segments + 1];
        Vector[] directions = new Vector[Windsock.Segments];
        nodes[0] = new Point(top.X, top.Y + 10);
        for (int i = 0; i < Windsock.Segments; i++)
        {
            double angle = sock.SegmentAngle(i);
            // An angle of 0 points straight down, as (sin, cos) gives (0, 1). Each node follows
            // from the previous node plus one segment length in that direction.
            directions[i] = new Vector(Math.Sin(angle), Math.Cos(angle));
            nodes[i + 1] = nodes[i] + directions[i] * Windsock.SegmentLength;
        }
        for (int i = 0; i < Windsock.Segments; i++)
        {
            Vector normalA = NodeNormal(directions, i);
            Vector normalB = NodeNormal(directions, i + 1);
            // Each quad uses the radius at its two nodes. Both neighbours share the node normal
            // and radius, so adjacent quads meet edge to edge.
            double radiusA = sock.RadiusAt(i);
            double radiusB = sock.RadiusAt(i + 1);

            StreamGeometry body = new();
            using (StreamGeometryContext context = body.Open())
            {
                context.BeginFigure(nodes[i] + normalA * radiusA, true, true);
                context.LineTo(nodes[i + 1] + normalB * radiusB, true, true);
                context.LineTo(nodes[i + 1] - normalB * radiusB, true, true);
                context.LineTo(nodes[i] - normalA * radiusA, true, true);
            }
            // Segments alternate between the red and the white brush, starting with red.
            dc.DrawGeometry(i % 2 == 0 ? sockRed : sockWhite, sockEdge, body);
        }

        // The ring at the open end keeps the mouth round and its angle visible.
        Vector open = NodeNormal(directions, 0) * 14;
        dc.DrawLine(ringPen, nodes[0] + open, nodes[0] - open);
        dc.DrawLine(hangerPen, top, nodes[0]);
        dc.DrawEllipse(bolt, darkPen, top, 4, 4);
        dc.Pop();
    }

    /// <summary>The unit normal at a node of the chain, averaged over the segments beside it.</summary>
    private static Vector NodeNormal(Vector[] directions, int node)
    {
        // The end nodes take their single segment's direction. Inner nodes sum the two directions
        // beside them, so the normal bisects the bend.
        Vector direction = node == 0
            ? directions[0]
            : node == directions.Length
                ? directions[directions.Length - 1]
                : directions[node - 1] + directions[node];
        direction.Normalize();
        // (x, y) becomes (y, -x), which turns the unit direction by 90°.
        return new Vector(direction.Y, -direction.X);
    }

    // -------- HUD and overlays --------

    private void DrawHud(DrawingContext dc, GameWorld world, bool muted)
    {
        // In the ready phase only the best time and the mute note are shown in the corners.
        if (world.Phase != GamePhase.Ready)
        {
            DrawText(dc, $"Zeit {world.SurvivalTime:0.0} s", 24, 24, 14, 0);
            DrawText(dc, $"Ausgewichen {world.Dodged}", 18, 24, 46, 0, null, false);
        }
        if (world.BestTime > 0)
        {
            DrawText(dc, $"Bestzeit {world.BestTime:0.0} s", 18, W - 100, 18, 1);
        }
        if (muted)
        {
            DrawText(dc, "Ton aus (M)", 15, W - 24, 688, 1, null, false);
        }

        // In ambient mode this method is not called. While playing unpaused, no case matches and
        // no panel is drawn.
        switch (world.Phase)
        {
            case GamePhase.Ready:
                DrawPanel(dc, 60, 290);
                DrawText(dc, "Balance Game", 40, W / 2, 76, 0.5);
                DrawText(dc, "Schiebe das Gewicht mit der Maus oder den Pfeiltasten.", 18, W / 2, 138, 0.5, null, false);
                DrawText(dc, "Die Wippe kippt, die Seifenblase rollt hinterher.", 18, W / 2, 162, 0.5, null, false);
                DrawText(dc, "Weiche den fallenden Blättern aus -", 18, W / 2, 186, 0.5, null, false);
                DrawText(dc, "und lass die Blase nicht von der Wippe fallen.", 18, W / 2, 210, 0.5, null, false);
                DrawText(dc, "Fang den PRIVEBEX-Zettel - er schützt die Blase 15 Sekunden lang.",
                         18, W / 2, 236, 0.5, null, false);
                // This places a smaller, tilted note sheet beside the line about catching the
                // note.
                Matrix noteScale = Matrix.Identity;
                noteScale.Scale(0.8, 0.8);
                noteScale.Rotate(-10);
                noteScale.Translate(332, 248);
                DrawNoteSheet(dc, noteScale);
                DrawText(dc, "Klicken oder Pfeiltaste zum Starten", 26, W / 2, 268, 0.5, accent);
                DrawText(dc, "M: Ton an/aus     P: Pause     B: Pause im Grünen     Esc: Schließen",
                         15, W / 2, 312, 0.5, null, false);
                break;

            case GamePhase.Playing when world.Paused:
                DrawPanel(dc, 60, 140);
                DrawText(dc, "Pause", 40, W / 2, 76, 0.5);
                DrawText(dc, "P zum Fortsetzen", 20, W / 2, 142, 0.5, null, false);
                break;

            case GamePhase.GameOver:
                DrawPanel(dc, 60, 250);
                DrawText(dc, "Geplatzt!", 40, W / 2, 76, 0.5);
                // Every cause other than Ground is reported as a leaf hit.
                string cause = world.Cause == PopCause.Ground
                    ? "Die Seifenblase ist von der Wippe gefallen."
                    : "Ein Blatt hat die Seifenblase getroffen.";
                DrawText(dc, cause, 19, W / 2, 140, 0.5, null, false);
                DrawText(dc, $"Zeit {world.SurvivalTime:0.0} s  -  {world.Dodged} Blättern ausgewichen",
                         19, W / 2, 172, 0.5, null, false);
                if (world.NewBest)
                {
                    DrawText(dc, "Neue Bestzeit!", 22, W / 2, 210, 0.5, accent);
                }
                // The restart prompt appears only once the world allows a restart.
                if (world.CanRestart)
                {
                    DrawText(dc, "Klicken oder Pfeiltaste für ein neues Spiel",
                             24, W / 2, 256, 0.5, accent);
                }
                break;
        }
    }

    private void DrawPanel(DrawingContext dc, double top, double height)
    {
        dc.DrawRoundedRectangle(panel, panelPen, new Rect(300, top, 680, height), 18, 18);
    }

    private void DrawText(DrawingContext dc, string value, double size, double x, double y,
                          double align, Brush? text = null, bool bold = true, bool shadowed = true)
    {
        FormattedText formatted = new(value, System.Globalization.CultureInfo.CurrentCulture,
                                      FlowDirection.LeftToRight, bold ? boldFace : regularFace, size,
                                      textShadow, pixelsPerDip);
        // Align is the fraction of the text width placed left of x: 0 is left-aligned, 0.5 centred
        // and 1 right-aligned. A 200-wide text at x 640 with align 0.5 starts at 540.
        double left = x - formatted.Width * align;
        if (shadowed)
        {
            // The text is first built with the shadow brush and drawn offset by 1.5. Its
            // foreground is then switched, and it is drawn again at the true position.
            dc.DrawText(formatted, new Point(left + 1.5, y + 1.5));
        }
        formatted.SetForegroundBrush(text ?? this.text);
        dc.DrawText(formatted, new Point(left, y));
    }

    // -------- Shared helpers --------

    /// <summary>The fill and the darker vein and rim pens of a leaf colour, built once per colour.</summary>
    private (Brush fill, Pen vein, Pen rim) LeafPaint(Color color)
    {
        // Paint is cached per colour, so brushes and pens are created only once for each distinct
        // leaf colour.
        if (!leafPaint.TryGetValue(color, out var paint))
        {
            // The dark shade keeps 60 % of each channel and is fully opaque. For example, R 200
            // becomes 120.
            SolidColorBrush dark = Frozen(new SolidColorBrush(Color.FromArgb(
                255, (byte)(color.R * 0.6), (byte)(color.G * 0.6), (byte)(color.B * 0.6))));
            // The pens are very thin because they are drawn inside the leaf's scaling transform.
            paint = (Frozen(new SolidColorBrush(color)), FrozenPen(dark, 0.07), FrozenPen(dark, 0.04));
            leafPaint[color] = paint;
        }
        return paint;
    }

    /// <summary>
    /// The result always lands in [0, modulus) for a positive modulus, including negative values.
    /// For example, Mod(-30, 1580) gives 1550.
    /// </summary>
    private static double Mod(double value, double modulus) => (value % modulus + modulus) % modulus;

    private static Color Hex(string value) => (Color)ColorConverter.ConvertFromString(value);

    private static T Frozen<T>(T freezable) where T : Freezable
    {
        // Freezing makes a WPF object read-only, so it can be shared across frames.
        freezable.Freeze();
        return freezable;
    }

    private static Pen FrozenPen(Brush brush, double thickness) =>
        Frozen(new Pen(brush, thickness)
        {
            StartLineCap = PenLineCap.Round,
            EndLineCap = PenLineCap.Round,
            LineJoin = PenLineJoin.Round,
        });

    private static Geometry FrozenGeometry(string markup) => Frozen(Geometry.Parse(markup));

    /// <summary>
    /// On any failure this returns null, and the callers then draw the text label or a note without
    /// a logo.
    /// </summary>
    private static ImageSource? LoadPrivebexLogo(int size)
    {
        try
        {
            BitmapImage image = new();
            image.BeginInit();
            image.UriSource = new Uri($"pack://application:,,,/GUIRenderSupport;component/Assets/privebex_logo_{size}.png",
                                      UriKind.Absolute);
            // OnLoad reads the whole image during EndInit, so the image can be frozen straight
            // afterwards.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();
            image.Freeze();
            return image;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>A rolling line spanning the screen and beyond with a smooth Bezier curve through it.</summary>
    private static Geometry RollingHills(Random rng, double minY, double maxY, double bottomY, int points)
    {
        List<Point> line = new(points);
        // The points span 1480 units starting at -100, running from -100 to 1380 beyond both
        // screen edges. For example, 5 points are spaced 370 apart.
        double spacing = 1480.0 / (points - 1);
        for (int i = 0; i < points; i++)
        {
            // The first and last points are not jittered, so the shape always reaches both ends.
            // The others shift by up to ±20 % of the spacing.
            double jitter = (i == 0 || i == points - 1) ? 0 : (rng.NextDouble() - 0.5) * spacing * 0.4;
            line.Add(new Point(-100 + i * spacing + jitter, minY + rng.NextDouble() * (maxY - minY)));
        }

        StreamGeometry geometry = new();
        using (StreamGeometryContext context = geometry.Open())
        {
            // The figure starts on the bottom line and closes back to it, which fills everything
            // below the curve.
            context.BeginFigure(new Point(line[0].X, bottomY), true, true);
            context.LineTo(line[0], true, false);
            for (int i = 0; i < line.Count - 1; i++)
            {
                // The indices are clamped at both ends, so the first and last segments reuse their
                // end point as the missing neighbour.
                Point p0 = line[Math.Max(i - 1, 0)];
                Point p1 = line[i];
                Point p2 = line[i + 1];
                Point p3 = line[Math.Min(i + 2, line.Count - 1)];
                // Catmull-Rom control points at one sixth of the neighbour differences make the
                // curve pass through every point with matching tangents.
                context.BezierTo(p1 + (p2 - p0) / 6, p2 - (p3 - p1) / 6, p2, true, true);
            }
            context.LineTo(new Point(line[^1].X, bottomY), true, false);
        }
        return Frozen(geometry);
    }
}
