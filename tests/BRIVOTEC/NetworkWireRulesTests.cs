using BRIVOTEC.Converters;
using BRIVOTEC.Network.Logical;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Logical.Messages;
using BRIVOTEC.Network.Logical.Serialization;
using BRIVOTEC.Network.Physical;
using BRIVOTEC.Network.Physical.Serialization;
using BRIVOTEC.Security.Data;
using Xunit;

namespace DRATAVELHostProgram.Tests.BRIVOTEC;

/// <summary>
/// What a peer's adapter reads back of what another one wrote: connector certificates as P5191
/// credentials and status messages in relay form.
/// </summary>
public class NetworkWireRulesTests
{
    static NetworkWireRulesTests()
    {
        NetworkAddressManager.Security.SetDefaultKey(System.Security.Cryptography.RSA.Create(2048));
    }

    [Fact]
    public void AnOrdinaryConnectorCertificateValidatesAfterP5191AndADisabledOneDoesNot()
    {
        var address = NetworkAddressManager.AllocateAddress("W");

        var received = NetworkAddressManager.CreateCertificate(address).ExportToP5191().ImportFromP5191();
        Assert.Equal(CertificateValidationResult.Validated, NetworkAddressManager.Security.ValidateCertificate(received));

        var disabled = NetworkAddressManager.CreateCertificate(address, disabled: true).ExportToP5191().ImportFromP5191();
        Assert.Equal(CertificateValidationResult.InvalidSignature, NetworkAddressManager.Security.ValidateCertificate(disabled));
    }

    [Fact]
    public void AConnectorCertificateWhoseCredentialIsRejectedIsNotKeptForItsAddress()
    {
        var certificate = NetworkAddressManager.CreateCertificate(NetworkAddressManager.GetRandomNetworkName("R"), System.Security.Cryptography.RSA.Create(2048));
        var manager = new AddressManager(NetworkAddressManager.Security);
        AddressValidationEventHandler reject = (sender, args) => args.Reject();
        NetworkAddressManager.AddressValidationHandler += reject;
        try
        {
            Assert.Throws<System.ApplicationException>(() => manager.Register(certificate));
        }
        finally
        {
            NetworkAddressManager.AddressValidationHandler -= reject;
        }

        Assert.Null(Assert.Single(manager.Addresses).Certificate);
    }

    [Fact]
    public void EmptyStringsOfAStatusMessageGoOnTheWireAndComeBackAsNull()
    {
        var lookup = new NetworkStatusMessage().WithContent(NetworkMessageFactory.CreateServiceLookup("one.example"));

        var relay = MessageSerialization.SerializeMessage(lookup);
        var read = Assert.IsType<NetworkStatusMessage>(MessageSerialization.DeserializeMessage(relay));

        var element = Assert.IsType<ServiceResolverElement>(Assert.Single(read.Contents));
        Assert.Equal("one.example", element.ServiceName);
        Assert.Null(element.ErrorMessage);
        Assert.Null(read.UserText);
    }

    [Fact]
    public void AFailedAuthenticationSessionCanStartAuthenticationAgain()
    {
        var session = new global::BRIVOTEC.Components.Security.AuthenticationSession(null, NetworkAddressManager.AllocateAddress("A"), NetworkAddressManager.AllocateAddress("B"));
        session.BeginAuthRequest();
        session.Report(new System.Exception("refused"));
        Assert.True(session.IsFailed);

        Assert.NotNull(session.BeginAuthRequest());
        Assert.False(session.IsFailed);
    }

    [Fact]
    public void AWholeFrameWithAnUnknownControlElementIsSkippedAndTheNextFrameIsRead()
    {
        var stream = new System.IO.MemoryStream();
        using (var writer = new NetworkFrameWriter(stream, true))
        {
            writer.WriteBitmap(FrameBitmap.ControlData);
            writer.WriteBuffer(new byte[] { 0xEE, 0xEE });
        }
        FrameSerializer.WriteFrame(new FrameHeader { SCN = 5, Data = new byte[] { 1, 2, 3 }, DataLength = 3 }, stream);
        stream.Position = 0;

        Assert.Null(FrameSerializer.ReadFrame(stream));
        var next = FrameSerializer.ReadFrame(stream);
        Assert.NotNull(next);
        Assert.Equal(5, next.SCN);
        Assert.Equal(new byte[] { 1, 2, 3 }, next.Data);
    }
}
