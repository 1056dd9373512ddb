using BRIVOTEC.Consensus;
using Common;
using Xunit;

namespace DRATAVELHostProgram.Tests.BRIVOTEC;

public class BronKerboschTests
{
    [Fact]
    public void FindsTheLargestCliqueOfTheMembershipGraph()
    {
        var graph = new SparseMatrix<int>(5, 5);
        foreach (var (i, j) in new[] { (0, 1), (1, 2), (0, 2), (2, 3), (3, 4) })
        {
            graph.Set(i, j, 1);
            graph.Set(j, i, 1);
        }

        Assert.Equal(new[] { 0, 1, 2 }, BronKerbosch.GetCliqueRelaxed(graph).OrderBy(i => i));
        Assert.Equal(3, BronKerbosch.GetCliques(graph).Count());
    }
}
