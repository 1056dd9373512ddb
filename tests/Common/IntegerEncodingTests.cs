using System.IO;
using Common;
using Xunit;

namespace DRATAVELHostProgram.Tests.Common;

public class IntegerEncodingTests
{
    [Fact]
    public void LongValuesComeBackAsTheyWereWritten()
    {
        // long.MinValue takes all ten bytes of the encoding.
        foreach (var value in new[] { 0L, -1L, 64L, -65L, long.MaxValue, long.MinValue })
        {
            var stream = new MemoryStream();
            stream.WriteVarInteger(value);
            stream.Position = 0;
            Assert.Equal(value, stream.ReadVarInteger());
        }
    }
}
