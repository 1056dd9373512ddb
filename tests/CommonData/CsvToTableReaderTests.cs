using Common.Data;
using Xunit;

namespace DRATAVELHostProgram.Tests.CommonData;

public class CsvToTableReaderTests
{
    [Fact]
    public void ParsesNamedColumnsAndNormalizesFields()
    {
        var reader = new CsvToTableReader { HasColumnNames = true }.Parse("id;name;id\n1; Ann ;x\n2;  \n");

        Assert.Equal(new[] { "id", "name", "id_2" }, reader.Table.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
        Assert.Equal(2, reader.Table.Rows.Count);
        Assert.Equal("Ann", reader.Table.Rows[0]["name"]);
        Assert.Equal(DBNull.Value, reader.Table.Rows[1]["name"]);
        Assert.Throws<InvalidOperationException>(() => reader.Parse("again"));
    }
}
