using Serialization.MIME.Transforms;
using Xunit;

namespace DRATAVELHostProgram.Tests.Serialization;

public class MimeTransformTests
{
    [Fact]
    public void EightBitEncodingCarriesOctetsAbove127()
    {
        var input = new byte[] { (byte)'g', 0xC3, 0xB6, (byte)'\r', (byte)'\n', 0x7F, 0xFF };
        var output = new byte[16];
        int icount = input.Length, ocount = output.Length;

        new EightBitEncodeTransform().Transform(input, 0, ref icount, output, 0, ref ocount, true);

        Assert.Equal(input, output.Take(ocount).ToArray());
        Assert.Equal(input.Length, icount);
    }
}
