using Common;
using Common.Html;
using Xunit;

namespace DRATAVELHostProgram.Tests.Serialization;

public class BrowserHtmlWriterTests
{
    [Fact]
    public void WritesNestedElementsAndFlushesWhenTheOutermostCloses()
    {
        var output = new MemoryStream();
        var type = typeof(IBrowserHtmlWriter).Assembly.GetType("Serialization.HTML.BrowserHtmlWriter");
        var writer = (IBrowserHtmlWriter)Activator.CreateInstance(type, output);

        using (writer.StartDataContextSection("/repo/docs", "listing"))
        {
            writer.WriteHeading("title");
            writer.WriteParagraphText("a < b & c");
            writer.Write("<b>x</b>", HtmlTextKind.Fragment);
        }

        var html = System.Text.Encoding.UTF8.GetString(output.ToArray());
        Assert.Contains("<section class=\"listing\" data-context=\"/repo/docs\">", html);
        Assert.Contains("<h1>title</h1>", html);
        Assert.Contains("<p>a &lt; b &amp; c</p>", html);
        Assert.Contains("<b>x</b></section>", html);
    }
}
