using System.Security.Cryptography.X509Certificates;
using DORLERIA.Security;
using DRATAVEL.Security;
using Security.Context;
using Xunit;

namespace DRATAVELHostProgram.Tests.DRATAVEL;

public class HostCertificateLoaderTests
{
    [Fact]
    public void SetupCreatesTheSelfSignedRepositoryCredentialInTheWorkingDirectory()
    {
        var directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

        var security = HostCertificateLoader.CreateCredential(new PfxProtectionService(), "repo1", "cube://repo1.example.invalid/", "repo1.pfx", directory);

        Assert.Contains("CN=repo1", security.ToDebugString());
        Assert.True(security.HasPrivateKey);
        Assert.True(File.Exists(Path.Combine(directory, "repo1.pfx")));
        Directory.Delete(directory, true);
    }

    [Fact]
    public void AStoredCertificateOpensByItsCertificateHashAlone()
    {
        var directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        var certificate = HostCertificateLoader.CreateCredential(new PfxProtectionService(), "repo2", "cube://repo2.example.invalid/", "repo2.pfx", directory).GetX509Certificate2(false);
        using (var store = new X509Store("MY", StoreLocation.CurrentUser))
        {
            store.Open(OpenFlags.ReadWrite);
            store.Add(new X509Certificate2(certificate.RawData));
        }
        try
        {
            var security = HostCertificateLoader.OpenCredential(new PfxProtectionService(), "x509-certhash:" + certificate.GetCertHashString());

            Assert.Equal(certificate.GetCertHashString(), security.GetX509Certificate2(false).GetCertHashString());
        }
        finally
        {
            using (var store = new X509Store("MY", StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Remove(new X509Certificate2(certificate.RawData));
            }
            Directory.Delete(directory, true);
        }
    }

    /// <summary>
    /// zero.example.pfx, without password: a self-signed certificate and its RSA key, whose DQ at
    /// the length the modulus calls for begins with the bytes 00 2A.
    /// </summary>
    private const string ZeroBytePfx = @"
        MIACAQMwgAYJKoZIhvcNAQcBoIAEggXHMIAwgAYJKoZIhvcNAQcBoIAEggMFMIIDATCCAv0GCyqGSIb3DQEMCgECoIICsjCCAq4w
        KAYKKoZIhvcNAQwBAzAaBBSlPMr8F85bdJ7zh14g3JpPJzAL8QICBAAEggKAWnbqnck7pY0TWVx1RtUYzDdNg/e2+yOXJOHarWyl
        h4zvFG1/uDXjMrUyFESDZPpwMPbrljTkZ6PO4u/IraBuPYGFjFn+20loCJdexqDqw/dCp+BlN5qIZIj0cOlJgQx9hyPej18q52tt
        JHef+OrOHgqSUTL0qAO+iPMp1cAz1QaTTV7u2WfJVSVcCMO9BQoYrWhwONOKuW9WZ4NvkzqUPK/Udnp/n6J85NBoEyRo9iv+V54g
        +AgDhz+3LmPJ9GG1eIqc/nkdMwzl9CXe23YvZlZHAtL3OfcXl7uSsKx6DdLRLqmahtfRG0pVdhOFuiXishgGXy9an+9xWWQorzDR
        ENi6mjeFEpbZREnSSx0Degpir8eMD21JqXRlzvZghIdqpklnRHa8UDj/pgzOkr41FWsCDL+RCQKn1l/ZWPb896g3VFDEGp5P74QC
        ATi98yC2BTTjBkXtbN2J43rQLPMCwQPClhYtAa6/BkIGrzl5qX0bfeEi5BHdEIgI5b1xpQ7CVEy86QjeDGZsqXo7BT4Bs2oex/vh
        tHGPUn70yNOOZ7vzqcUs8OFSZGFghfoG9/O5EP98rYQepGkCbio1itqMTB1XsHMfynIWvG6My9d41oOqB14S2eL7HDIS64H3ezbc
        1KnTWRznCznDfIFQPRmwdJ8RwPtPYxrP7LjvH3FPWyuIcRIH6nL1yHDEBVu2r5G7is+dXdqBYEONQjolBa34i6SEcmpIdmj/D+YK
        VsxdnszhqzSZvEx6WbIzRuhiQPV62xI7hFjDXhBKDHkOf1lI0XPFbDB3vrFPxL91JUh5GjjfFzniOTqPWvfNdC8Hw8osjXToDeq7
        stcWrZcWGvsHMjE4MBEGCSqGSIb3DQEJFDEEHgIAazAjBgkqhkiG9w0BCRUxFgQU1SdT/PVvpGExKAQJdf9/UMb+SRQAAAAAMIAG
        CSqGSIb3DQEHBqCAMIACAQAwgAYJKoZIhvcNAQcBMCgGCiqGSIb3DQEMAQYwGgQUJHrWbM4ZIGcAFSSonYJYewPC7IkCAgQAgIIC
        UMewWhgXXaHaWNH5BpwTvXjB/rQN4saaNLqegJ8QV3gmzGG6wrfbmYX3//vpzLoHuerzZR2piQXPq/y+fmAL/G8EgOBdqph7G+RV
        A4MP9BDsQCszIo2cZx/HcM0Rqt/XrfaJ08X7vF1vsOZuR7iX6WaqO1MJkkGB7si5xs4FI+i3Dor0RZ5by35qDgTGuPIAzRXZ8bmN
        z3oQeOWPVscuu85lw9jVmharwwtx4IhwCp7uSBpOECgK8aTr6LvlCrTBjR40xo0OW7VC7M5jPYz0LEozQJ5mWty5lgwxgoKu8L32
        hI9MqotTOpm8DoG+sIjgBDCdO+6ccz5xoiG+3RTAylkBleqovRlsU1xt5h3sRx5lqun1YULLz2BqBYCIQ7qH+X9xY0S/aR1riAaG
        OfNikUdyxwew6YRMOpEaSbTLwf2o+22vPTfaubwEdJKj2nDvOlsmSuOdaWcVUTXQreYa08cXUkNoZWPLfrIJuAFINHoh+eR3e+28
        mAcwl2gLfP+njVlwJALZ0BD/hZlVP6N6ZRfq1fdQCDnGUoVhsGVpSrrv53H5maxb+EwPIz5kjnbUhJUJn8HI9U4mRkhb6kwQO7KN
        qMSjtJkBe22CxKFpfcyu80M0YtjMgOVUQw870OS/VvMPBcR98lhuxh/p0tAhm9kV/xW0uW5P5u126gLcFZDF6lftSLTu9PFtuswI
        bU7wyrkyfq5PzNO6GfAENrOHhBBcVCAJI4PHIIscrnyxJqkt9TIB6ZDZP3gUPuCNTcMFOjYTWoeOyfodg9J4UbKPZkcAAAAAAAAA
        AAAAAAAAADA9MCEwCQYFKw4DAhoFAAQUX72CZst8M+xtrJ5dvnxPLcrPQRwEFLuKILujGcCK1L11phciuUGClQoqAgIEAAAA";

    [Fact]
    public void TheRepositoryCredentialKeepsAKeyWhoseParameterBeginsWithAZeroByte()
    {
        var directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        File.WriteAllBytes(Path.Combine(directory, "zero.example.pfx"), Convert.FromBase64String(ZeroBytePfx));

        var security = HostCertificateLoader.OpenCredential(new PfxProtectionService(), "zero.example.pfx:plain:", directory);

        Assert.True(security.HasPrivateKey);
        Directory.Delete(directory, true);
    }
}
