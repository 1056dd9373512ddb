using DORLERIA.Configuration;
using DORLERIA.Security;
using Security;
using Security.Configuration;
using Security.Interfaces.Certificates;
using Security.Interfaces.KeyStores;
using Security.KeyStores;
using Xunit;

namespace DRATAVELHostProgram.Tests.Security;

[Collection("DORLERIAConfiguration")]
public class DeviceCertificateTests
{
    [Fact]
    public void DeviceCertificateIsSelfSignedOnTheDeviceNameWithTheKeyTheStoreKeeps()
    {
        var folder = Path.Combine(Path.GetTempPath(), "device-" + Guid.NewGuid());
        Directory.CreateDirectory(folder);
        DORLERIAConfiguration.SecurityDirectory = folder;

        var credential = (ECICSecurityCredential)DeviceCertificateManager.DeviceCertificate;
        Assert.Equal(Environment.MachineName, credential.CommonName);

        // a second store on the same folder loads the key, and the certificate validates with it
        var store = new KeyStoreFactory().CreateKeyStore(new KeyStoreParameters(new DefaultLocalFileKeyStoreConfiguration())
        {
            Label = DORLERIAConfiguration.DeviceCertificateKeyStoreName,
            Path = DORLERIAConfiguration.DeviceCertificateDirectory,
        });
        var certificate = (IECICertificate)CertificateFactory.LoadCertificate(((ICertificate)credential.Certificate).GetBytes());
        var keys = certificate.Validate(store);

        Assert.Equal(store.OpenStatic("dorleria:certificate:device-key").ID, keys.Single().ID);
        Assert.Equal(credential.KeyIdentifier, certificate.KeyID);
    }
}
