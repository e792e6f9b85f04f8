/*
 * Scatters up to ten flowers along the meadow by random rejection and works out where each head
 * sits as the wind blows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace BalanceGame.Game
{
    /// A small flower in the meadow along the bottom of the window.
    internal sealed class MeadowFlower(Point stemBase, double stemHeight, double headRadius, FlowerKind kind)
    {

        public Point StemBase { get; } = stemBase;
        public double StemHeight { get; } = stemHeight;       // up from the base
        public double HeadRadius { get; } = headRadius;
        public FlowerKind Kind { get; } = kind;

        /// The head sways with the wind and a slow sine, and the stem bows a
        /// little under the wind.
        public Point HeadPosition(double time, double wind)
        {
            // Full wind leans the head 0.3 stem heights, 8.4 px on a 28 px stem, and lowers it by
            // a tenth. The small sine is phased by X so neighbours differ.
            double sway = (wind * 0.5 + 0.08 * Math.Sin(time * 1.8 + StemBase.X * 0.03))
                * StemHeight * 0.6;
            return new Point(StemBase.X + sway, StemBase.Y - StemHeight * (1 - 0.1 * Math.Abs(wind)));
        }

        public static List<MeadowFlower> Plant(Random rng, Pond pond)
        {
            List<MeadowFlower> flowers = [];
            // Gives up after 500 tries, so fewer than ten may come back. Bases stay at least 70 px
            // apart, and with no pond the band from 530 to 750 px stays clear.
            for (int tries = 0; tries < 500 && flowers.Count < 10; tries++)
            {
                double x = 30 + rng.NextDouble() * 1220, y = 625 + rng.NextDouble() * 75;
                if (pond is null && Math.Abs(x - 640) < 110) continue;
                if (flowers.Any(f => Math.Abs(f.StemBase.X - x) < 70)) continue;
                // Lower bases get taller stems and larger heads: y 700 gives t 1, stems of 46 to
                // 54 px and radius 10.
                double t = (y - 620) / 80;
                double stemHeight = 28 + t * 18 + rng.NextDouble() * 8;
                double headRadius = 6 + t * 4;
                // Checks the stem's foot, middle and top, each with points just past the head on
                // both sides, against the rim widened by a quarter.
                if (pond is not null && new[] { 0.0, 0.5, 1 }.Any(stem =>
                        pond.Contains(new(x, y - stemHeight * stem), -0.25) ||
                        pond.Contains(new(x - headRadius - 8, y - stemHeight * stem), -0.25) ||
                        pond.Contains(new(x + headRadius + 8, y - stemHeight * stem), -0.25)))
                    continue;
                flowers.Add(new(new(x, y), stemHeight, headRadius, (FlowerKind)rng.Next(4)));
            }
            return [.. flowers.OrderBy(f => f.StemBase.Y)];
        }
    }
}
