namespace TelraDor.Tests;

// Ids leave the instance only as short hashes; a client's short id must come back as the original.
public sealed class IdHashTests
{
    [Fact]
    public void A_short_app_id_resolves_back_to_the_original_global_id()
    {
        var handler = new OaxIdHashHandler();
        handler.SetApps(["Vendor.Import.Csv", "Vendor.Calc.Sum", "Vendor.Export.Json"]);

        var shortId = handler.ShortenApp("Vendor.Calc.Sum").Value!;

        Assert.StartsWith("a", shortId);
        Assert.DoesNotContain("Calc", shortId);
        Assert.Equal("Vendor.Calc.Sum", handler.ResolveApp(shortId).FullId);
        // The full id is accepted as well, in any case, and comes back as it was registered.
        Assert.Equal("Vendor.Calc.Sum", handler.ResolveAppOrThrow("vendor.calc.sum"));
    }

    [Fact]
    public void An_id_of_the_other_kind_or_an_unknown_one_is_refused_with_its_reason()
    {
        var handler = new OaxIdHashHandler();
        handler.SetApps(["Vendor.Import.Csv"]);
        var nodes = new OaxIdHashIndex('n');
        var nodeId = nodes.Shorten("#12");

        Assert.Equal("#12", nodes.Resolve(nodeId).FullId);
        Assert.Equal(OaxIdFailure.WrongNamespace, handler.ResolveApp(nodeId).Failure);
        Assert.Equal(OaxIdFailure.Unknown, handler.ResolveApp("a0000000000").Failure);
        Assert.Throws<OaxArgumentException>(() => handler.ResolveAppOrThrow("nonsense"));
    }
}
