using Common;
using Xunit;

namespace DRATAVELHostProgram.Tests.Common;

public class TreeTests
{
    [Fact]
    public void FindsMountsAlongPathsAndImpliedFolders()
    {
        var tree = new Tree<string>();
        tree.Set(new[] { "a" }, "mount-a");
        tree.Set(new[] { "a", "b", "c" }, "mount-abc");
        tree.Set(new[] { "x", "y" }, "file-xy");

        // The deepest mount on the way to a/b/c/d is a/b/c; the remaining path is d.
        var deepest = tree.GetResultsAlong(new[] { "a", "b", "c", "d" }).Last();
        Assert.Equal(new[] { "a", "b", "c" }, deepest.Path);
        Assert.Equal(new[] { "mount-a", "mount-abc" }, tree.AllAlongPresent(new[] { "a", "b", "c" }));

        // A folder implied only by a deeper entry is a child without value.
        var child = tree.Children(new[] { "x" }).Single();
        Assert.Equal("file-xy", child.Value);
        Assert.Null(tree.Children(null).Single(c => c.Path[0] == "x").Value);

        // Unsetting the only value below x drops the implied folder too.
        tree.Set(new[] { "x", "y" }, null);
        Assert.Empty(tree.Children(new[] { "x" }));
        Assert.DoesNotContain(tree.Children(null), c => c.Path[0] == "x");

        tree.Remove(new[] { "a", "b" });
        Assert.Equal(new[] { "mount-a" }, tree.All());
    }
}
