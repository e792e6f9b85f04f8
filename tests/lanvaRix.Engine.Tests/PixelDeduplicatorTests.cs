/*
 * Checks that PixelDeduplicator.Deduplicate caps a large random series at MaxRenderPoints. It also
 * checks that a list no longer than DeduplicationThreshold comes back as the same instance, and
 * that extreme outliers on a very short canvas still yield points.
 */
using lanvaRix.Engine.Renderer;

namespace lanvaRix.Engine.Tests;

public class PixelDeduplicatorTests
{
    [Fact]
    public void LargeSeries_IsCappedAtTheRenderBudget_SmallOnesPassUntouched()
    {
        // A fixed seed keeps the 200,000 random values, and so the reduced count, the same on
        // every run.
        var rnd = new Random(7);
        var points = Enumerable.Range(0, 200_000)
            .Select(i => new ChartDataPoint { Arg = i, Val = rnd.NextDouble() * 1000 }).ToList();

        var reduced = PixelDeduplicator.Deduplicate(points, 1280, 800);
        Assert.InRange(reduced.Count, 1, PixelDeduplicator.MaxRenderPoints);

        var small = points.Take(PixelDeduplicator.DeduplicationThreshold).ToList();
        // Assert.Same checks reference identity, so a list at the threshold must be returned as it
        // is, not copied.
        Assert.Same(small, PixelDeduplicator.Deduplicate(small, 1280, 800));

        // Outliers on a canvas lower than its two outlier strips still land inside it.
        points[0] = new ChartDataPoint { Arg = 0, Val = -1e6 };
        points[1] = new ChartDataPoint { Arg = 1, Val = 1e6 };
        Assert.NotEmpty(PixelDeduplicator.Deduplicate(points, 1280, 4));
    }
}
