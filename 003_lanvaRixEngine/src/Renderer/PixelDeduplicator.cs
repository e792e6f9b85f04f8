// PixelDeduplicator.cs
using lanvaRix.Data;
using System;
using System.Collections.Generic;

namespace lanvaRix.Engine.Renderer
{
    /// <summary>A lightweight point substitute carrying only the data needed for a scatter chart.</summary>
    internal sealed class ChartDataPoint
    {
        public object Arg { get; init; }
        public double Val { get; init; }
    }

    /// <summary>
    /// Reduces the number of points before they are passed to the chart.
    ///
    /// Stage 1 — Percentile range:
    ///   A histogram gives the 1st–99th percentile of the Y values. Values outside
    ///   this range are mapped into thin strips at the bottom and top of the canvas,
    ///   so stray readings stay visible without squeezing the main range.
    ///
    /// Stage 2 — One point per pixel cell:
    ///   Only the first point that falls into each pixel cell is kept.
    ///   Points with a non-numeric argument or value are always kept.
    ///
    /// Stage 3 — Column extremes (if more than MaxRenderPoints remain):
    ///   For each pixel column the minimum and maximum points are kept; the
    ///   remaining points are sampled evenly to fill the budget.
    /// </summary>
    internal static class PixelDeduplicator
    {
        /// <summary>
        /// Lists of this size or smaller are returned untouched, as the same instance.
        /// </summary>
        internal const int DeduplicationThreshold = 10_000;
        /// <summary>
        /// Budget for stage 3; stage 2 results at or under it are returned directly.
        /// </summary>
        internal const int MaxRenderPoints        = 50_000;

        // ── Public API ────────────────────────────────────────────────────────
        internal static List<ChartDataPoint> Deduplicate(
            List<ChartDataPoint> points,
            double canvasW,
            double canvasH,
            Func<double, double> yTransform = null,
            Func<double, double> xTransform = null)
        {
            if (points.Count <= DeduplicationThreshold) return points;

            // A failing conversion yields NaN, so the point is treated as non-numeric and kept.
            static double TryConvert(IConvertible c)
            {
                try { return Convert.ToDouble(c); } catch { return double.NaN; }
            }

            // Transform values BEFORE clipping so percentile range, slot counts,
            // and bucket lookups all operate on display-space values.
            static double ArgToDouble(object arg) => arg switch
            {
                double d                   => d,
                float f                    => (double)f,
                decimal m                  => (double)m,
                int i                      => (double)i,
                long l                     => (double)l,
                DateTime dt                => (double)dt.Ticks,
                string                     => double.NaN,
                IConvertible c             => TryConvert(c),
                _                          => double.NaN,
            };
            double XV(double v) => xTransform != null ? xTransform(v) : v;
            double YV(double v) => yTransform != null ? yTransform(v) : v;

            // ── Stage 1: Range via percentile clipping ────────────────────────
            //
            // For logarithmic axes all arithmetic (clip range, slot sizes, bucket
            // lookups) runs in log10 space so every aspect of rendering is
            // consistent with how the axis will actually draw the data.
            //
            // For linear axes yTransform is null and all functions are identity.

            double minArg = double.MaxValue;
            double maxArg = double.MinValue;
            double minVal = double.MaxValue;   // transformed
            double maxVal = double.MinValue;   // transformed

            foreach (var p in points)
            {
                double arg = XV(ArgToDouble(p.Arg));
                double val = YV(p.Val);
                if (!double.IsNaN(arg)) { if (arg < minArg) minArg = arg; if (arg > maxArg) maxArg = arg; }
                if (!double.IsNaN(val)) { if (val < minVal) minVal = val; if (val > maxVal) maxVal = val; }
            }
            // Returns the input when either axis has no spread, including when no value is numeric
            // at all. This also keeps argRange and yTotalRange nonzero for the divisions below.
            if (maxArg <= minArg || maxVal <= minVal) return points;

            double argRange = maxArg - minArg;
            double yTotalRange = maxVal - minVal;

            int w = Math.Max(1, (int)canvasW);
            int h = Math.Max(1, (int)canvasH);

            // Fast Percentile Search via 2000-bin O(N) Histogram
            const int BINS = 2000;
            int[] histogram = new int[BINS];
            foreach (var p in points)
            {
                double val = YV(p.Val);
                if (double.IsNaN(val)) continue;
                // Maps minVal to bin 0 and maxVal to bin 1999; the clamp absorbs rounding at both
                // ends.
                int bin = (int)Math.Clamp(((val - minVal) / yTotalRange) * (BINS - 1), 0, BINS - 1);
                histogram[bin]++;
            }

            double yP01 = minVal, yP99 = maxVal;
            // Targets count every point, but NaN values never enter the histogram. With 20,000
            // points the targets are 200 and 19,800. If the running count never reaches targetP99,
            // yP99 stays at maxVal.
            long cumulativeCount = 0, targetP01 = (long)(points.Count * 0.01);
            long targetP99 = (long)(points.Count * 0.99);
            bool foundP01 = false;

            for (int i = 0; i < BINS; i++)
            {
                cumulativeCount += histogram[i];
                if (!foundP01 && cumulativeCount >= targetP01)
                {
                    yP01 = minVal + ((i / (double)(BINS - 1)) * yTotalRange);
                    foundP01 = true;
                }
                if (cumulativeCount >= targetP99)
                {
                    yP99 = minVal + ((i / (double)(BINS - 1)) * yTotalRange);
                    break;
                }
            }

            // Falls back to 1.0 in transformed units when the core band is flat, so it cannot divide by zero.
            double yVisSpan = (yP99 - yP01) > 0 ? yP99 - yP01 : 1.0;
            bool   hasLowOut  = yP01 > minVal;
            bool   hasHighOut = yP99 < maxVal;

            // Strip height is a twentieth of the canvas and at least 5 pixels, so h = 600 gives
            // 30. Both strips use the same height.
            int strip = (hasLowOut || hasHighOut)
                ? Math.Max(5, h / 20)
                : 0;

            int stripLoH      = hasLowOut  ? strip : 0;
            int stripHiH      = hasHighOut ? strip : 0;
            int activeCanvasH = Math.Max(1, h - stripLoH - stripHiH);

            // ── Stage 2: One point per pixel cell ───────────────────────────────
            var bucketBins = new bool[w * h];
            var validPoints = new List<ChartDataPoint>();
            var validBucketColumns = new List<int>();

            foreach (var p in points)
            {
                double argLocal = XV(ArgToDouble(p.Arg));
                double valLocal = YV(p.Val);

                // Non-numeric points skip bucketing and are all kept; -1 marks them for stage 3.
                if (double.IsNaN(argLocal) || double.IsNaN(valLocal))
                {
                    validPoints.Add(p);
                    validBucketColumns.Add(-1);
                    continue;
                }

                int bucketX = (int)((argLocal - minArg) / argRange * (w - 1));

                // Row 0 holds the lowest values. Low outliers fill rows 0 to stripLoH - 1, the
                // core band follows, and high outliers fill the top stripHiH rows.
                int sy;
                if (hasLowOut && valLocal < yP01)
                    sy = (int)Math.Clamp((valLocal - minVal) / (yP01 - minVal) * (stripLoH - 1), 0, stripLoH - 1);
                else if (hasHighOut && valLocal > yP99)
                    sy = (h - stripHiH) + (int)Math.Clamp((valLocal - yP99) / (maxVal - yP99) * (stripHiH - 1), 0, stripHiH - 1);
                else
                    sy = stripLoH + (int)(((valLocal - yP01) / yVisSpan) * (activeCanvasH - 1));
                sy = Math.Clamp(sy, 0, h - 1);

                int bIdx = (sy * w) + bucketX;

                // The first point reaching a cell wins, so input order decides which duplicate
                // survives.
                if (!bucketBins[bIdx])
                {
                    bucketBins[bIdx] = true;
                    validPoints.Add(p);
                    validBucketColumns.Add(bucketX);
                }
            }

            if (validPoints.Count <= MaxRenderPoints) return validPoints;

            // ── Stage 3: Extract Extremes Per Pixel-Column ──────────────────────
            var colMin_Idx = new int[w];
            var colMin_Val = new double[w];

            var colMax_Idx = new int[w];
            var colMax_Val = new double[w];

            for (int i = 0; i < w; i++)
            {
                colMin_Idx[i] = -1; colMax_Idx[i] = -1;
                colMin_Val[i] = double.MaxValue; colMax_Val[i] = double.MinValue;
            }

            for (int i = 0; i < validPoints.Count; i++)
            {
                int bx = validBucketColumns[i];
                if (bx < 0) continue; // Non-numeric rows excluded from scan columns

                double v = YV(validPoints[i].Val);

                // Strict comparisons keep the earliest point on ties. A column with one point
                // yields the same index twice, which the set below merges.
                if (v > colMax_Val[bx])
                {
                    colMax_Val[bx] = v;
                    colMax_Idx[bx] = i;
                }
                if (v < colMin_Val[bx])
                {
                    colMin_Val[bx] = v; colMin_Idx[bx] = i;
                }
            }

            var extremeSet = new HashSet<int>();
            for (int bx = 0; bx < w; bx++)
            {
                if (colMax_Idx[bx] >= 0) extremeSet.Add(colMax_Idx[bx]);
                if (colMin_Idx[bx] >= 0) extremeSet.Add(colMin_Idx[bx]);
            }

            // Kept points come first in stage-2 order and sampled interior points are appended
            // after them, so the result is not in input order overall.
            var sortedOutput = new List<ChartDataPoint>();
            var interiorPool = new List<ChartDataPoint>();

            for (int i = 0; i < validPoints.Count; i++)
            {
                if (extremeSet.Contains(i) || validBucketColumns[i] < 0)
                    sortedOutput.Add(validPoints[i]);
                else
                    interiorPool.Add(validPoints[i]);
            }

            // Extremes and non-numeric points are never dropped; if they fill the budget, no
            // interior point is added.
            int remainingSlots = MaxRenderPoints - sortedOutput.Count;

            if (remainingSlots < interiorPool.Count)
            {
                if (remainingSlots > 0)
                {
                    // Takes an even stride through the pool: 90,000 interior points and 30,000
                    // slots give a step of 3, taking indices 0, 3, 6 and so on.
                    double step = (double)interiorPool.Count / remainingSlots;
                    for (int k = 0; k < remainingSlots; k++)
                        sortedOutput.Add(interiorPool[(int)(k * step)]);
                }
            }
            else
            {
                sortedOutput.AddRange(interiorPool);
            }

            return sortedOutput;
        }
    }
}
