using DRATAVEL.Configuration;
using Xunit;

namespace DRATAVELHostProgram.Tests.DRATAVEL;

public class CUBEConfigurationParametersTests
{
    [Fact]
    public void ConfigurationFileSetsTheParametersItNames()
    {
        // As the host reads its -c file.
        var file = Path.GetTempFileName();
        File.WriteAllText(file, "<configuration><appSettings><add key=\"HostName\" value=\"repo.example\"/><add key=\"Protocols\" value=\"https;crrp\"/></appSettings></configuration>");
        try
        {
            var parameters = CubeRepositoryConfigurationHelper.LoadConfigurationParameters(file, true);
            Assert.Equal("repo.example", parameters.HostName);
            Assert.Equal("https;crrp", parameters.Protocols);
            Assert.Null(parameters.ServiceName);
        }
        finally
        {
            File.Delete(file);
        }

        Assert.Throws<FileNotFoundException>(() => CubeRepositoryConfigurationHelper.LoadConfigurationParameters(file, true));
        Assert.Null(CubeRepositoryConfigurationHelper.LoadConfigurationParameters(file, false).HostName);
    }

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
