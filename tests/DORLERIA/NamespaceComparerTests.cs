using System;
using System.Linq;
using DORLERIA.Changes;
using DORLERIA.Content.Streams;
using DORLERIA.Namespaces;
using DORLERIA.Namespaces.Strategies;
using Xunit;

namespace DRATAVELHostProgram.Tests.DORLERIA;

public class NamespaceComparerTests
{
    // An item both sides hold at the same time with the same digest is left as it is; what only
    // the target holds is not named.
    [Fact]
    public void YieldsTheChangesThatTurnTheTargetIntoTheSource()
    {
        var time = new DateTime(2026, 12, 14, 0, 0, 0, DateTimeKind.Utc);
        Change Kept() => new Change("kept.txt", Template.file).WithChangeTime(time).WithContent(new StaticStreamContent(new byte[] { 1, 2, 3 }, 3));
        var target = new ChangeSet()
            .WithElement(new Change("docs", Template.directory)
                .WithElement(Kept())
                .WithElement(new Change("gone.txt", Template.file).WithContent("old"))
                .WithElement(new Change("other.txt", Template.file).WithContent("other")));
        var source = new ChangeSet()
            .WithElement(new Change("docs", Template.directory)
                .WithElement(Kept())
                .WithElement(new Change("new.txt", Template.file).WithContent("new"))
                .WithElement(new Change("gone.txt", Template.delete)));

        var difference = new NamespaceComparer { Strategy = new UpdateNamespaceComparerStrategy() }.Difference(target, source);

        var docs = difference.Elements.Single();
        Assert.Equal(Template.directory, docs.Kind);
        Assert.Equal(
            new[] { ("kept.txt", Template.any), ("new.txt", Template.file), ("gone.txt", Template.delete) },
            docs.Elements.Select(e => (e.Name, e.Kind)));
    }
}
