using DRATAVEL.Converters;
using Xunit;

namespace DRATAVELHostProgram.Tests.DRATAVEL;

public class CapacityConverterTests
{
    [Fact]
    public void ReadsQuotasWithDecimalPrefixesAndPrintsThemBack()
    {
        Assert.Equal(1000000000L, CapacityConverter.ParseQuota("1gb"));
        Assert.Equal(2500000L, CapacityConverter.ParseQuota("2.5M"));
        Assert.Equal(700L, CapacityConverter.ParseQuota("700"));

        Assert.Equal("2.50mb", CapacityConverter.FormatQuota(2500000));
        Assert.Equal("1.00gby", CapacityConverter.FormatCapacity(1000000000));
        Assert.Equal("999by", CapacityConverter.FormatCapacity(999));
    }
}
