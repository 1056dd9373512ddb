using System.Security.Cryptography.X509Certificates;
using Security.X500;
using Xunit;

namespace DRATAVELHostProgram.Tests.Security;

public class DistinguishedNameTests
{
    [Fact]
    public void TextOfANameWithALocalityReadsBackAsTheSameName()
    {
        // the locality has no short name, so its text is the dotted OID
        var name = new DistinguishedName(new X500DistinguishedName("CN=host.example.org, L=Berlin").RawData);

        var text = name.ToString();

        Assert.Contains("2.5.4.7=Berlin", text);
        Assert.Equal(name.ToNode().GetOuterBytes(), DistinguishedName.Parse(text).ToNode().GetOuterBytes());
    }
}
