using BalanceGame.Game;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

namespace BalanceGame.Rendering;

internal sealed partial class SceneRenderer
{
	private void DrawPondSection(DrawingContext dc, GameWorld world, PondSection section)
	{
		// This must run before any cached shape field is read below.
		EnsureSectionShapes(section);
		var time = world.Time;
		var wind = world.Wind.Value;

		// Shore strip: sky, sun and a shallow grassed bank behind the water.
		dc.DrawRectangle(sky, null, new Rect(0, 0, W, 205));
		dc.DrawEllipse(sunGlow, null, new Point(1100, 105), 120, 120);
		dc.DrawEllipse(sun, null, new Point(1100, 105), 40, 40);
		DrawClouds(dc, world);
		DrawBushes(dc, shoreBushes, time, wind);
		dc.DrawGeometry(farShore, null, sectionFarShore);
		dc.DrawGeometry(sectionWater, null, SurfaceShape(section, 0, W, closed: true));

		foreach (var beam in section.Beams)
		{
			var strength = beam.Intensity * section.SunLevel;
			// Beams below 1% strength are skipped rather than pushed as invisible layers.
			if (strength < 0.01)
				continue;
			// Two pushes need two pops, in reverse order. The opacity is outermost.
			dc.PushOpacity(strength);
			// A unit point (u, v) maps to x = X + u·Width + v·BeamTilt·BeamDepth and y = 195 +
			// v·BeamDepth, so the bottom of the beam is sheared sideways by the tilt.
			dc.PushTransform(new MatrixTransform(
				new Matrix(beam.Width, 0, section.BeamTilt * BeamDepth, BeamDepth, beam.X, PondSection.Surface)));
			dc.DrawGeometry(beamLight, null, beamShape);
			dc.Pop();
			dc.Pop();
		}
		foreach (var speck in section.Specks)
		{
			dc.DrawEllipse(speckShades[speck.Shade], null,
				new Point(speck.X, speck.Y), speck.Size, speck.Size);
		}
		// Rear stems and shoots behind the fish.
		DrawPlants(dc, section, front: false);

		foreach (var stone in section.Stones)
		{
			var rx = stone.RadiusX;
			var ry = stone.RadiusY;
			dc.PushTransform(new RotateTransform(stone.Rotation, stone.X, stone.Y));
			dc.DrawEllipse(stoneShades[stone.Shade], null, stone.Center, rx, ry);
			dc.DrawEllipse(stoneShadow, null, new Point(stone.X + rx * 0.15, stone.Y + ry * 0.3),
				rx * 0.85, ry * 0.6);
			dc.DrawEllipse(stoneGloss, null, new Point(stone.X - rx * 0.3, stone.Y - ry * 0.45),
				rx * 0.40, ry * 0.22);
			dc.Pop();
		}

		// Bed: the muddy layer is one geometry, every further stratum another built at
		// a deeper offset in EnsureSectionShapes.
		dc.DrawGeometry(mud, null, sectionGround);
		for (int i = 0; i < sectionSoil.Length; i++)
			dc.DrawGeometry(soilLayers[i], null, sectionSoil[i]);
		foreach (var pad in section.Pads)
		{
			var stem = new StreamGeometry();
			using (var sc = stem.Open())
			{
				sc.BeginFigure(pad.Root, false, false);
				sc.BezierTo(pad.StemControl1, pad.StemControl2, new Point(pad.X, pad.Y + 1), true, true);
			}
			stem.Freeze();
			dc.DrawGeometry(null, lilyStemPen, stem);
			dc.DrawEllipse(rhizome, null, new Point(pad.Root.X, pad.Root.Y + 2), 10, 4.5);
		}
		// Submerged passengers, all drawn under the water surface.
		foreach (var bubble in section.Bubbles)
		{
			var centre = new Point(bubble.X, bubble.Y);
			dc.DrawEllipse(bubbleFill, bubblePen, centre, bubble.Radius, bubble.Radius);
			dc.DrawEllipse(highlightSmall, null, new Point(centre.X - bubble.Radius * 0.35, centre.Y - bubble.Radius * 0.35),
				bubble.Radius * 0.30, bubble.Radius * 0.30);
		}
		DrawParticles(dc, section.MudPuffs); // disturbed silt stirring on the bed
		foreach (var snail in section.Snails)
			DrawSnail(dc, snail);
		foreach (var tadpole in section.Tadpoles)
			DrawTadpole(dc, tadpole);
		foreach (var beetle in section.Beetles)
			DrawBeetle(dc, beetle, section.Time);
		foreach (var fish in section.Fish)
		{
			// Only fish that are not jumping are drawn here, under the surface. Jumping fish are
			// drawn after the water line and pads, so each fish appears exactly once.
			if (fish.Jump == null)
				DrawSectionFish(dc, fish);
		}
		foreach (var frog in section.Frogs)
		{
			// Only swimming frogs go under the surface. The other states are drawn after the water
			// line.
			if (frog.State == SectionFrogState.Swimming)
				DrawSwimmingFrog(dc, frog);
		}
		DrawPlants(dc, section, front: true);

		// Reeds sway with the wind, each on its own phase.
		foreach (var reed in sectionReeds)
		{
			// With wind 1 and a 100 px reed, the lean is 35 px, plus a ±2.5 px wobble.
			var sway = wind * 0.35 * reed.Height + Math.Sin(time * 1.7 + reed.Phase) * 2.5;
			dc.DrawLine(sectionReedPen, reed.Base,
				new Point(reed.Base.X + sway, reed.Base.Y - reed.Height));
			if (reed.HasHead)
			{
				// The head sits at 0.85 of both the sway and the height, so it stays on the
				// straight stem.
				var headX = reed.Base.X + sway * 0.85;
				var headY = reed.Base.Y - reed.Height * 0.85;
				var head = new Point(headX, headY);
				dc.DrawEllipse(reedHead, null, head, 4.0, 10);
			}
		}
		dc.DrawRectangle(bankGrass, null, new Rect(0, 178, section.LeftBank + 4, 5));
		dc.DrawRectangle(bankGrass, null, new Rect(section.RightBank - 4, 178,
			W - section.RightBank + 4, 5));
		DrawGrass(dc, world, bankBlades, 0, bankBlades.Length);
		DrawFlowers(dc, section.Flowers, section.Time, wind);
		foreach (var bunny in section.Bunnies)
			DrawBunny(dc, bunny);
		foreach (var sheep in section.Flock)
			DrawSheep(dc, sheep);
		dc.DrawGeometry(null, waterLine, SurfaceShape(section, section.WaterLeft - 2,
			section.WaterRight + 2, closed: false));
		foreach (var ripple in section.Ripples)
		{
			dc.PushOpacity(ripple.Opacity);
			// The ripple rides the surface at its x and is flattened to 18%: a radius of 20 gives
			// 3.6 px high.
			dc.DrawEllipse(null, ripplePen, new Point(ripple.Position.X, section.SurfaceY(ripple.Position.X)),
				ripple.Radius, ripple.Radius * 0.18);
			dc.Pop();
		}

		// Pads are drawn after the water line so the leaf floats on top. Their stems were drawn
		// earlier, under the surface.
		foreach (var pad in section.Pads)
		{
			dc.DrawEllipse(padBrush, sectionPadEdge, new Point(pad.X, pad.Y - 1), pad.Size, 4.5);
			if (pad.HasFlower)
			{
				var bloom = new Point(pad.X + pad.Size * 0.25, pad.Y - 3);
				// The scale is centred on the bloom, so the 3× lotus stays anchored to its pad.
				dc.PushTransform(new ScaleTransform(3, 3, bloom.X, bloom.Y));
				DrawLotus(dc, bloom, pad.FlowerColor);
				dc.Pop();
			}
		}

		foreach (var fish in section.Fish)
		{
			if (fish.Jump != null)
				DrawSectionFish(dc, fish); // jumps lift off over the surface
		}
		foreach (var frog in section.Frogs)
		{
			switch (frog.State)
			{
				case SectionFrogState.Sitting:
					// This uses the same 3.3 × Size scale as DrawSwimmingFrog, so a frog keeps its
					// size when it changes state.
					DrawSittingFrog(dc, frog.Position, SectionFrog.Scale * frog.Size, frog.Facing, frog.Inflation);
					if (frog.Tongue > 0)
					{
						dc.DrawLine(tonguePen, frog.Mouth, frog.TongueTip);
						dc.DrawEllipse(tongueBrush, null, frog.TongueTip, 2.4, 2.4);
						if (frog.HoldsPrey)
							dc.DrawEllipse(midgeBody, null, frog.TongueTip, 1.3, 1.3);
					}
					break;
				case SectionFrogState.Leaping:
				case SectionFrogState.Climbing:
					DrawSwimmingFrog(dc, frog); // same stretched pose as swimming
					break;
			}
		}
		foreach (var midge in section.Midges)
		{
			var p = midge.Position;
			// Wings flutter between two heights.
			var flap = ((int)((section.Time + midge.WingPhase) * 40) & 1) == 0 ? 1.8 : 1.0;
			dc.DrawEllipse(midgeWing, null, new Point(p.X - 1.2, p.Y - flap), 1.5, 0.7);
			dc.DrawEllipse(midgeWing, null, new Point(p.X + 1.2, p.Y - flap), 1.5, 0.7);
			dc.DrawEllipse(midgeBody, null, p, 1.3, 1.1);
		}
		DrawParticles(dc, section.Splashes); // splashes on the surface
		DrawBees(dc, section.Bees, section.Time);
		foreach (var butterfly in section.Butterflies)
			DrawButterfly(dc, butterfly);
	}

	private void DrawBeetle(DrawingContext dc, DivingBeetle beetle, double time)
	{
		var mirrored = Math.Cos(beetle.Heading) < 0;
		var matrix = Matrix.Identity;
		// The rim and legs are drawn pointing right, flipped when swimming left.
		matrix.Scale(mirrored ? -1 : 1, 1);
		matrix.Rotate(beetle.Heading * 180 / Math.PI + (mirrored ? 180 : 0));
		matrix.Translate(beetle.Position.X, beetle.Position.Y);
		dc.PushTransform(new MatrixTransform(matrix));
		// A middle leg sweeping its oar stroke behind the shell.
		var stroke = (20 + 150 * beetle.Legs) * Math.PI / 180;
		var shoulder = new Point(-2, 4);
		var foot = new Point(shoulder.X + 12 * Math.Cos(stroke), shoulder.Y + 12 * Math.Sin(stroke));
		// The fringe covers the outer 55% of the leg and is drawn first, so the leg line sits on
		// top of it.
		dc.DrawLine(beetleFringe, shoulder + (foot - shoulder) * 0.45, foot); // the bent leg catches the water
		dc.DrawLine(beetleLeg, shoulder, foot);
		// The wing rim shows all the way round, the shell covers the top.
		dc.DrawEllipse(beetleRim, null, new Point(0, 0), 13.6, 6.6);
		dc.DrawEllipse(beetleShell, null, new Point(0, 0), 13, 6);
		dc.DrawEllipse(beetleSheen, null, new Point(-1, -2.6), 9, 1.8); // catch on the shell
		dc.DrawLine(beetleSeam, new Point(6, -5.4), new Point(6.5, 5.2)); // the wing case split
		dc.DrawEllipse(beetleRim, null, new Point(13, 0.6), 3.4, 3.2);
		dc.DrawEllipse(beetleShell, null, new Point(12.6, 0.5), 3, 2.8);
		dc.DrawEllipse(fishEye, null, new Point(14, -0.6), 0.8, 0.8);
		// Front legs paddle on the up-stroke, the hind leg underneath kicks out.
		var paddle = Math.Sin(time * 9 + beetle.Position.X) * 0.8;
		dc.DrawLine(beetleLeg, new Point(15.2, -1), new Point(19, -3.5 + paddle));
		dc.DrawLine(beetleLeg, new Point(8, 5), new Point(11, 8.5 + paddle));
		dc.DrawLine(beetleLeg, new Point(3, 5.5), new Point(4.5, 9 - paddle));
		dc.Pop();
	}

	private void DrawTadpole(DrawingContext dc, Tadpole tadpole)
	{
		var mirrored = Math.Cos(tadpole.Heading) < 0;
		var matrix = Matrix.Identity;
		// Drawn with the nose along +x, mirrored when heading left.
		matrix.Scale(mirrored ? -2.2 : 2.2, 2.2);
		matrix.Rotate(tadpole.Heading * 180 / Math.PI + (mirrored ? 180 : 0));
		matrix.Translate(tadpole.Position.X, tadpole.Position.Y);
		dc.PushTransform(new MatrixTransform(matrix));
		var flick = 1.2 * Math.Sin(tadpole.WigglePhase);
		var fin = new StreamGeometry();
		using (var ctx = fin.Open())
		{
			ctx.BeginFigure(new Point(-2.5, -1.6), true, true);
			ctx.QuadraticBezierTo(new Point(-8, -2.4 + flick), new Point(-13, flick * 1.8), true, true);
			ctx.QuadraticBezierTo(new Point(-8, 2.4 + flick), new Point(-2.5, 1.6), true, true);
		}
		fin.Freeze();
		dc.DrawGeometry(tadpoleFin, null, fin);
		if (tadpole.HasLegs)
		{
			// A hind leg in two segments, moving with the tail.
			dc.DrawLine(tadpoleLeg, new Point(-2.5, 1.2), new Point(-4.5, 3 + flick * 0.2));
			dc.DrawLine(tadpoleLeg, new Point(-4.5, 3 + flick * 0.2), new Point(-6, 2.8 + flick * 0.3));
		}
		dc.DrawEllipse(tadpoleBody, null, new Point(0, 0), 3.6, 2.6);
		dc.DrawEllipse(tadpoleBelly, null, new Point(0.6, 0.9), 2.2, 1.0);
		dc.DrawEllipse(fishEye, null, new Point(2.0, -0.9), 0.55, 0.55);
		dc.Pop();
	}

	private void DrawSnail(DrawingContext dc, WaterSnail snail)
	{
		var along = snail.Along;
		var up = snail.Up;
		// Local +x maps to Along and local +y to the opposite of Up, so negative local y points
		// away from the surface the snail clings to. The later +y shift sinks the shell toward
		// that surface.
		dc.PushTransform(new MatrixTransform(new Matrix(
			along.X, along.Y, -up.X, -up.Y, snail.Position.X, snail.Position.Y)));
		var tuck = snail.Retracted;
		// Foot, head and feelers hide step by step as the snail retracts; the shell sinks with it.
		if (tuck < 0.9)
		{
			var extend = 1 - 0.8 * tuck;
			dc.DrawEllipse(snailFoot, null, new Point(1, -1.6), 8.5 * extend, 2.2);
			if (tuck < 0.5)
			{
				var head = new Point(7.5 * extend, -2.2);
				dc.DrawEllipse(snailFoot, null, head, 2.2, 2);
				if (tuck < 0.3)
				{
					dc.DrawLine(snailFeeler, head, new Point(head.X + 2.5, head.Y - 4));
					dc.DrawLine(snailFeeler, head, new Point(head.X + 0.8, head.Y - 4.5));
				}
			}
		}
		dc.PushTransform(new TranslateTransform(0, 2.5 * tuck));
		if (snail.Kind == SnailKind.RamsHorn)
		{
			dc.DrawEllipse(ramshornShell, null, new Point(-1, -8), 7, 7);
			// The coil drawn twice, the second pass offset: a double spiral.
			dc.DrawEllipse(null, ramshornCoil, new Point(-1, -8), 4.5, 4.5);
			dc.DrawEllipse(null, ramshornCoil, new Point(-1.4, -8.2), 2, 2);
		}
		else
		{
			dc.DrawGeometry(pondSnailShell, null, PondSnailShape);
			dc.DrawGeometry(null, pondSnailWhorl, PondSnailWhorls);
		}
		// This pops the shell offset, then the body transform.
		dc.Pop();
		dc.Pop();
	}

	private void DrawSwimmingFrog(DrawingContext dc, SectionFrog frog)
	{
		var scale = SectionFrog.Scale * frog.Size;
		var mirrored = Math.Cos(frog.Heading) < 0;
		var matrix = Matrix.Identity;
		matrix.Scale(mirrored ? -scale : scale, scale);
		matrix.Rotate(frog.Heading * 180 / Math.PI + (mirrored ? 180 : 0));
		matrix.Translate(frog.Position.X, frog.Position.Y);
		dc.PushTransform(new MatrixTransform(matrix));
		// A kick blends each leg from its stretched pose to its drawn-up pose.
		var kick = frog.Kick;
		// Back leg first so the body draws over its hip.
		DrawFrogLeg(dc, new Point(-6, -3.8), Lerp(new Point(-12.5, -4.8), new Point(-1.5, -6.8), kick),
			Lerp(new Point(-19, -4.4), new Point(-10, -7.2), kick), 20 * kick);
		dc.DrawEllipse(frogSkin, null, new Point(-1, -3.2), 7.5, 3.8);
		dc.DrawEllipse(frogBelly, null, new Point(0, -1.6), 5.5, 1.8);
		dc.DrawEllipse(frogSkin, null, new Point(6, -4.0), 4.5, 3.1);
		dc.DrawEllipse(frogDark, null, new Point(6.6, -6.8), 1.5, 1.5);
		dc.DrawEllipse(fishEye, null, new Point(7.0, -7.0), 0.6, 0.6);
		dc.DrawEllipse(frogSkin, null, new Point(5.2, -6.6), 1.8, 1.8);
		dc.DrawEllipse(fishEye, null, new Point(5.7, -6.8), 0.8, 0.8);
		dc.DrawLine(frogMouth, new Point(10.2, -3.4), new Point(6.6, -2.9));
		DrawFrogLeg(dc, new Point(-6, -2.4), Lerp(new Point(-12.5, -1.6), new Point(-1, 0.6), kick),
			Lerp(new Point(-19.5, -2.4), new Point(-10, 1.2), kick), -20 * kick);
		// The front arm close to the body, its fingers fanned out.
		var shoulder = new Point(4, -2.6);
		var wrist = new Point(1.6, -1.7);
		var hand = new Point(-1.4, -2.1);
		dc.DrawLine(frogUpperArm, shoulder, wrist);
		dc.DrawLine(frogForearm, wrist, hand);
		foreach (var spread in FingerSpread)
		{
			dc.DrawLine(frogFinger, hand, new Point(hand.X - 1.5 * Math.Cos(spread), hand.Y - 1.5 * Math.Sin(spread)));
		}
		dc.Pop();
	}

	/// <summary>
	/// A frog leg: thigh, shin, and the foot turned by <paramref name="toeAngle"/> at the ankle.
	/// </summary>
	private void DrawFrogLeg(DrawingContext dc, Point hip, Point knee, Point ankle, double toeAngle)
	{
		dc.DrawLine(frogThigh, hip, knee);
		dc.DrawLine(frogShin, knee, ankle);
		var matrix = Matrix.Identity;
		// The foot is rotated about its own origin first and then moved to the ankle. Swapping the
		// two steps would swing it around the leg's origin instead.
		matrix.Rotate(toeAngle);
		matrix.Translate(ankle.X, ankle.Y);
		dc.PushTransform(new MatrixTransform(matrix));
		dc.DrawGeometry(frogDark, null, FrogFoot);
		dc.Pop();
	}

	private void DrawSectionFish(DrawingContext dc, SectionFish fish)
	{
		var jump = fish.Jump;
		if (jump != null)
		{
			var toRight = jump.End.X >= jump.Start.X;
			DrawFishBody(dc, jump.Position, jump.Size, toRight ? 1 : -1,
				toRight ? jump.Angle : jump.Angle - 180, fish.Body, 0);
			return;
		}
		// A swimming fish tilts with its pitch; the tail beats with its phase.
		var facing = fish.FacingScale;
		var angle = fish.Pitch * 180 / Math.PI;
		// With a negative facing the x axis is mirrored, which reverses the sense of rotation, so
		// the pitch angle is negated to keep nose-up meaning nose-up.
		DrawFishBody(dc, fish.Position, SectionFish.Scale * fish.Size, facing, facing >= 0 ? angle : -angle,
			fish.Body, 18 * Math.Sin(fish.TailPhase));
	}

	/// <summary>
	/// Linear interpolation between two points: the two poses that make up a swim stroke
	/// are positions of the same limb, so blending them traces the kick.
	/// </summary>
	private static Point Lerp(Point a, Point b, double t) => new(
		a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t);

	private void DrawPlants(DrawingContext dc, PondSection section, bool front)
	{
		var layer = front ? 1 : 0;
		foreach (var plant in section.Plants)
		{
			if (plant.Front != front)
				continue;
			var nodes = plant.Joints;
			var stalk = new StreamGeometry();
			using (var ctx = stalk.Open())
			{
				ctx.BeginFigure(nodes[0], false, false);
				for (var i = 1; i < nodes.Length; i++)
					ctx.LineTo(nodes[i], true, true);
			}
			stalk.Freeze();
			var ribbon = plant.Kind == PlantKind.Ribbon;
			// Pens are indexed [layer][Shade], where layer 0 is rear and 1 is front. Shade must be
			// 0, 1 or 2, matching the three colours per row in PlantPens.
			dc.DrawGeometry(null, (ribbon ? ribbonPens : stalkPens)[layer][plant.Shade], stalk);
			if (ribbon)
				continue; // strap leaves have no blades to stroke on
			var milfoil = plant.Kind == PlantKind.Milfoil;
			// One stroked geometry for every leaf pair along the stalk, the leaves shortening
			// toward the tip.
			var blades = new StreamGeometry();
			using (var ctx = blades.Open())
			{
				for (var i = 1; i < nodes.Length; i++)
				{
					var up = nodes[i] - nodes[i - 1];
					up.Normalize();
					var side = new Vector(-up.Y, up.X);
					// The span falls from 1.0 at the base to 0.5 at the tip. With 5 joints, i=1
					// gives 0.875 and i=4 gives 0.5. With a single joint the loop never runs, so
					// there is no division by zero.
					var span = plant.LeafLength * (1.0 - 0.5 * i / (nodes.Length - 1));
					for (var s = -1; s <= 1; s += 2)
					{
						// Each blade fans out while heading up, so they fill the stalk's
						// whole column instead of hugging it; the nodes stay on the axis.
						var blade = (side * s * 0.85 + up * 0.5) * span;
						ctx.BeginFigure(nodes[i], false, false);
						ctx.LineTo(nodes[i] + blade, true, false);
						// Milfoil leaves branch again at their midpoint, the branch pointing
						// up the stalk.
						if (milfoil)
						{
							var fork = nodes[i] + blade * 0.5;
							ctx.BeginFigure(fork, false, false);
							ctx.LineTo(fork + up * span * 0.35, true, false);
						}
					}
				}
			}
			blades.Freeze();
			dc.DrawGeometry(null, (milfoil ? milfoilLeafPens : weedLeafPens)[layer][plant.Shade], blades);
		}
	}

	/// <summary>
	/// The rear row carries an alpha component, so rear plants look faded behind the fish. The
	/// front row is opaque.
	/// </summary>
	private static Pen[][] PlantPens(double thickness) =>
		new[] { new[] { "#A0558F55", "#A06EA060", "#A0457548" },
				new[] { "#3F7A35", "#5A9640", "#2F6030" } }
			.Select(layer => layer.Select(c => FrozenPen(Solid(c), thickness)).ToArray())
			.ToArray();

	/// <summary>
	/// The section's water surface between x in [from, to]; when closed, the outline runs
	/// down to the bottom edge so it can be filled.
	/// </summary>
	private static Geometry SurfaceShape(PondSection section, double from, double to, bool closed)
	{
		var g = new StreamGeometry();
		using (var ctx = g.Open())
		{
			if (closed)
			{
				ctx.BeginFigure(new Point(from, H), true, true);
				// The vertical sides are not stroked, so a closed shape only fills.
				ctx.LineTo(new Point(from, section.SurfaceY(from)), false, false);
			}
			else
			{
				ctx.BeginFigure(new Point(from, section.SurfaceY(from)), false, false);
			}
			// Samples are every 8 px, and the final LineTo hits `to` exactly. A span under 8 px
			// gives just the two end points.
			for (var x = from + 8; x < to; x += 8)
				ctx.LineTo(new Point(x, section.SurfaceY(x)), true, true);
			ctx.LineTo(new Point(to, section.SurfaceY(to)), true, true);
			if (closed)
				ctx.LineTo(new Point(to, H), false, false);
		}
		return Frozen(g);
	}

	/// <summary>
	/// Builds the section's ground strata, far shore, bushes, bank grass and reeds.
	/// </summary>
	private void EnsureSectionShapes(PondSection section)
	{
		// Shapes are cached by section identity, so they are rebuilt only when a different section
		// object arrives. The Random is unseeded, so every rebuild gives a new shore layout.
		if (ReferenceEquals(sectionShapesFor, section))
			return;
		var rng = new Random();
		// Every shape below is built once per section and then reused on every frame.
		sectionGround = GroundShape(section, 0.0);
		sectionSoil =
		[
			GroundShape(section, 45),
			GroundShape(section, 95),
		];
		sectionFarShore = RollingHills(rng, 162, 176, 201, 14);
		var bushList = new List<Bush>();
		for (var x = 20.0 + rng.NextDouble() * 80; x < W; x += 120 + rng.NextDouble() * 160)
		{
			var spread = 30 + rng.NextDouble() * 40;
			var baseSize = 12 + rng.NextDouble() * 10;
			var blobCount = 4 + rng.Next(3);
			var blobs = new (double X, double Y, double Radius, int Shade)[blobCount];
			for (var i = 0; i < blobCount; i++)
			{
				var radius = baseSize * (0.35 + rng.NextDouble() * 0.2);
				var py = -(radius * 0.6 + rng.NextDouble() * baseSize * 0.5);
				blobs[i] = ((rng.NextDouble() - 0.5) * spread, py, radius,
					py < -baseSize * 0.5 ? 2 : rng.Next(2));
			}
			bushList.Add(new Bush(new Point(x, 178), blobs.OrderBy(b => b.Shade).ToArray(),
				rng.NextDouble() * Math.PI * 2));
		}
		shoreBushes = bushList.ToArray();
		// Grass along both banks, reaching two pixels past each bank's edge.
		var blades = new List<Blade>();
		foreach (var (from, to) in new[] { (0.0, section.LeftBank + 2), (section.RightBank - 2, W) })
		{
			for (var x = from; x < to; x += 2 + rng.NextDouble() * 3)
				blades.Add(new Blade(x, 181, 8 + rng.NextDouble() * 12, rng.Next(grassPens.Length)));
		}
		bankBlades = blades.ToArray();
		// Reeds on both shores: clusters at the bank's water-side edge and a few scattered
		// in the shallows, rooted on the ground there.
		var reeds = new List<Reed>();
		(double start, double end, double waterEdge, int facing)[] shoreEdges =
		[
			(0, section.LeftBank, section.WaterLeft, 1),
			(section.RightBank, W, section.WaterRight, -1),
		];
		foreach (var (start, end, waterEdge, facing) in shoreEdges)
		{
			// Dense clusters within 50 px of the bank's edge.
			var clusters = 6 + rng.Next(5);
			for (var c = 0; c < clusters; c++)
			{
				// On the left shore the clusters fill the last 50 px before LeftBank. On the right
				// shore they fill the first 50 px after RightBank.
				var xf = facing > 0 ? end - rng.NextDouble() * 50 : start + rng.NextDouble() * 50;
				reeds.Add(new Reed(new Point(xf, 181),
					70 + rng.NextDouble() * 60, rng.NextDouble() < 0.45,
					rng.NextDouble() * Math.PI * 2));
			}
			var scattered = 3 + rng.Next(4);
			for (var c = 0; c < scattered; c++)
			{
				// Facing sends scattered reeds out into the water: rightward from the left edge,
				// leftward from the right edge.
				var xf = waterEdge + facing * (6 + rng.NextDouble() * 40);
				var waterY = section.GroundY(xf);
				if (waterY > 255)
					continue; // too deep for reeds
				// The height grows with depth, which pins the top at y 146 minus up to 50:
				// whatever waterY is, every scattered reed ends between y 96 and 146.
				reeds.Add(new Reed(new Point(xf, waterY + 1),
					waterY - 195 + 50 + rng.NextDouble() * 50, rng.NextDouble() < 0.45,
					rng.NextDouble() * Math.PI * 2));
			}
		}
		sectionReeds = reeds.ToArray();
		// The cache key is set last, so a build that throws partway is retried on the next frame
		// instead of leaving half-built shapes marked as current.
		sectionShapesFor = section;
	}

	private static Geometry GroundShape(PondSection section, double offset)
	{
		var g = new StreamGeometry();
		using (var ctx = g.Open())
		{
			ctx.BeginFigure(new Point(0, H), true, true);
			for (var x = 0.0; x <= W; x += 8.0)
			{
				// The top layer follows GroundY exactly. Deeper strata get an 8 px wave, with the
				// offset doubling as its phase so the strata do not run parallel.
				var wave = offset > 0 ? 8 * Math.Sin(x / 90 + offset) : 0.0;
				ctx.LineTo(new Point(x, section.GroundY(x) + offset + wave), true, true);
			}
			// The closing edge along the bottom is filled but not stroked.
			ctx.LineTo(new Point(W, H), true, false);
		}
		return Frozen(g);
	}
}
