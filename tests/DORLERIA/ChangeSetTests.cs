using System.Linq;
using DORLERIA;
using DORLERIA.Changes;
using DORLERIA.Extensions;
using Xunit;

namespace DRATAVELHostProgram.Tests.DORLERIA;

public class ChangeSetTests
{
    [Fact]
    public void BuildsPathsAndFiltersOutDeletedChanges()
    {
        var cset = ChangeSetFactory.CreateChangeSet()
            .WithElement(ChangeSetFactory.File("docs/readme.txt", "text"))
            .WithElement(ChangeSetFactory.Delete("old.txt"));

        Assert.Equal(20, Base32Length(cset.ID));
        var docs = cset.Elements.First();
        Assert.Equal(("docs", Template.any), (docs.Name, docs.Kind));
        Assert.Equal(("readme.txt", Template.file, (object)"text"), (docs.Elements.Single().Name, docs.Elements.Single().Kind, docs.Elements.Single().Content));

        var kept = cset.Filter(e => e.Change.Kind != Template.delete);
        Assert.Equal(cset.ID, kept.ID);
        Assert.Equal(new[] { "docs" }, kept.Elements.Select(c => c.Name));
        Assert.Equal(2, kept.TotalCount());

        var moved = kept.PrependPath(new[] { "home", "user" });
        Assert.Equal(4, moved.TotalCount());
        Assert.Equal("user", moved.Elements.Single().Elements.Single().Name);
    }

    [Fact]
    public void FilterWithNoChildrenDropsEmptiedContainers()
    {
        var cset = ChangeSetFactory.CreateChangeSet().WithElement(ChangeSetFactory.Delete("a/b"));

        Assert.Single(cset.Filter(e => e.Change.Kind != Template.delete).Elements);
        Assert.Empty(cset.Filter(e => e.Change.Kind != Template.delete, noChildren: true).Elements);
    }

    private static int Base32Length(string id) => global::Common.Base32Encoding.GetBytes(id).Length;
}
