using System.Linq;
using DORLERIA;
using DORLERIA.Changes;
using DORLERIA.Interfaces;
using DORLERIA.Namespaces;
using Xunit;

namespace DRATAVELHostProgram.Tests.DORLERIA;

public class NamespaceTests
{
    [Fact]
    public void WritesChangeSetsIntoTheTreeAndReadsThemBack()
    {
        var ns = new RootNamespace();
        var inserted = 0;
        ns.Inserted += (s, e) => inserted++;

        var output = ns.Write(ChangeSetFactory.CreateChangeSet().WithElement(ChangeSetFactory.File("docs/readme.txt", "text")));
        var docs = output.Elements.Single();
        Assert.Equal((Template.directory, ChangeDisposition.Replace), (docs.Kind, docs.Disposition));
        Assert.Equal(ChangeDisposition.Replace, docs.Elements.Single().Disposition);

        var again = ns.Write(ChangeSetFactory.CreateChangeSet().WithElement(ChangeSetFactory.File("docs/readme.txt", "text")));
        Assert.Equal(ChangeDisposition.unchanged, again.Elements.Single().Elements.Single().Disposition);

        var read = ns.Read(new ReadOptions("docs"));
        Assert.Equal(("readme.txt", (object)"text"), (read.Elements.Single().Name, read.Elements.Single().Content));

        ns.Write(ChangeSetFactory.CreateChangeSet().WithElement(ChangeSetFactory.Delete("docs/readme.txt")));
        Assert.Empty(ns.Read(new ReadOptions("docs")).Elements);
        Assert.Null(ns.Read(new ReadOptions("nothing")));
        Assert.Equal(3, inserted);
    }
}
