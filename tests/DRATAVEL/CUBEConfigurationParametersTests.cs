using Common.Data;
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
    public void ConnectionStringFollowsTheProviderAndBindsToADetectedDriver()
    {
        // As the host's ValidateConnectionString after DetectDrivers.
        var root = Path.GetTempPath();
        var parameters = new CUBEConfigurationParameters { WorkingDirectory = root, DataDirectory = "data", DatabaseCatalogName = "CUBE" };
        Assert.Equal(Path.Combine(root, "data"), parameters.GetDataDirectory());
        Assert.Equal("Provider=VDB;Data Source=" + Path.Combine(root, "data", "Database") + ";CreateIf=true;Initial Catalog=CUBE", parameters.GetConnectionString(createif: true));

        parameters.DatabaseProvider = "MSSQL";
        parameters.DataSource = "db1";
        DbProviderDetector.DetectDrivers();
        var binding = DbConnectionFactory.GetBinding(parameters.GetConnectionString());
        Assert.Equal("MSSQL", binding.Provider);
        Assert.Equal("Data Source=db1;Integrated Security=true;Initial Catalog=CUBE", binding.ConnectionString);
        Assert.Throws<NotSupportedException>(() => DbConnectionFactory.GetBinding("Provider=NONE;Data Source=x"));
    }
}
