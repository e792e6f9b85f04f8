using TelraDor.Contracts;

namespace TelraDor.Tests;

// Every answer leaves through the contract serializer, which writes only catalogued contract types.
public sealed class ContractSerializerTests
{
    [Fact]
    public void A_catalogued_contract_is_written_in_camel_case_with_its_nulls()
    {
        var json = OaxContractSerializer.Serialize(new OaxApprovalPackageClosedContract("closed", null!));

        Assert.Equal("{\"status\":\"closed\",\"hint\":null}", json);
    }

    private sealed record NotCatalogued(string Secret);

    [Fact]
    public void A_type_outside_the_catalogue_is_refused_and_named()
    {
        var violation = Assert.Throws<OaxContractViolationException>(() => OaxContractSerializer.Serialize(new NotCatalogued("x")));
        Assert.Equal(typeof(NotCatalogued), violation.OffendingType);

        // A dictionary is refused even though its elements are allowed scalars.
        Assert.Throws<OaxContractViolationException>(() => OaxContractSerializer.Serialize(new Dictionary<string, string> { ["a"] = "b" }));
    }
}
