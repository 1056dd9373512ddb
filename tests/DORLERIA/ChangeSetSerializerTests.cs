using System.IO;
using System.Linq;
using DORLERIA;
using DORLERIA.Changes;
using DORLERIA.Content.Attributes;
using DORLERIA.Serialization;
using Xunit;

namespace DRATAVELHostProgram.Tests.DORLERIA;

public class ChangeSetSerializerTests
{
    [Fact]
    public void WritesAChangeSetAsXmlAndReadsItBack()
    {
        var cset = ChangeSetFactory.CreateChangeSet()
            .WithChangeTime(new System.DateTime(2026, 12, 13, 10, 0, 0, System.DateTimeKind.Utc))
            .WithElement(ChangeSetFactory.Directory("docs"))
            .WithElement(ChangeSetFactory.Attribute(":$note", new TextContent { Text = "hello" }));

        var serializer = new XmlChangeSetSerializer();
        var stream = new MemoryStream();
        serializer.Write(cset, stream);
        var read = serializer.Read(stream);

        Assert.Equal(cset.ID, read.ID);
        Assert.Equal(cset.ChangeTime, read.ChangeTime);
        Assert.Equal(new[] { ("docs", Template.directory), (":$note", Template.attribute) }, read.Elements.Select(e => (e.Name, e.Kind)));
        Assert.Equal("hello", ((TextContent)read.Elements.Last().Content).Text);
        Assert.Contains("quasadex:dorleria", cset.ToXml());
    }

    [Fact]
    public void ReadsANestedChangeBackWithTheSetsAuthor()
    {
        var cset = ChangeSetFactory.CreateChangeSet().WithAuthor("alice")
            .WithElement(ChangeSetFactory.Directory("docs").WithAuthor("alice")
                .WithElement(ChangeSetFactory.File("a.txt").WithAuthor("alice")));

        var serializer = new XmlChangeSetSerializer();
        var stream = new MemoryStream();
        serializer.Write(cset, stream);
        var read = serializer.Read(stream);

        Assert.Equal("alice", read.Elements.Single().Elements.Single().R.Author);
    }
}
