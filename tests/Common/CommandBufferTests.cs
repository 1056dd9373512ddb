using Common;
using Xunit;

namespace DRATAVELHostProgram.Tests.Common;

public class CommandBufferTests
{
    private static void Receive(CommandBuffer cb, string text)
    {
        var bytes = System.Text.Encoding.ASCII.GetBytes(text);
        Assert.True(cb.GetBuffer(out var start, out var length));
        Array.Copy(bytes, 0, cb.Buffer, start, bytes.Length);
        cb.CommitBytes(bytes.Length);
    }

    [Fact]
    public void SplitsResponseLinesAndUnstuffsMultiLineContent()
    {
        var cb = new CommandBuffer();
        Receive(cb, "+OK 2 octets\r\nHello\r\n..dot\r\n.");
        Assert.Equal("+OK 2 octets", cb.ReadLine());

        var content = new byte[100];
        var len = content.Length;
        Assert.False(cb.ReadContent(content, 0, ref len, false));
        Assert.Equal("Hello\r\n.dot\r\n", System.Text.Encoding.ASCII.GetString(content, 0, len));

        Receive(cb, "\r\n+OK next\r\n");
        len = content.Length;
        Assert.True(cb.ReadContent(content, 0, ref len, false));
        Assert.Equal(0, len);
        Assert.Equal("+OK next", cb.ReadLine());
        Assert.Null(cb.ReadLine());
    }
}
