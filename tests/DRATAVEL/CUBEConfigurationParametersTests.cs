using DRATAVEL.Configuration;
using Xunit;

namespace DRATAVELHostProgram.Tests.DRATAVEL;

public class CUBEConfigurationParametersTests
{
    [Fact]
    public void ConnectionStringFollowsTheProviderAndTheDataDirectory()
    {
        var root = Path.GetTempPath();
        var parameters = new CUBEConfigurationParameters { WorkingDirectory = root, DataDirectory = "data", DatabaseCatalogName = "CUBE" };

        Assert.Equal(Path.Combine(root, "data"), parameters.GetDataDirectory());
        Assert.Equal("Provider=VDB;Data Source=" + Path.Combine(root, "data", "Database") + ";CreateIf=true;Initial Catalog=CUBE", parameters.GetConnectionString(createif: true));

        parameters.DatabaseProvider = "MSSQL";
        parameters.DataSource = "db1";
        Assert.Equal("Provider=MSSQL;Data Source=db1;Integrated Security=true;Initial Catalog=CUBE", parameters.GetConnectionString());
    }
}
