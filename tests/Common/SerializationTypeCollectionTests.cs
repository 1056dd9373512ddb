using Common;
using QUASADEX.Attributes;
using Xunit;

namespace DRATAVELHostProgram.Tests.Common;

[SerializationSyntax(SyntaxIdentifier.Unknown)]
public class TopLevelRecord
{
}

public class PlainRecord
{
}

public class RecordTypeSet : ITypeSet
{
    public IEnumerable<Type> GetTypes() => new[] { typeof(TopLevelRecord), typeof(PlainRecord) };
}

public class SerializationTypeCollectionTests
{
    [Fact]
    public void TypesAreNumberedByTheirSyntaxAndLoadedAgainByTypeSetIdentifier()
    {
        var types = SerializationTypeCollection.LoadTypeSet(typeof(RecordTypeSet));
        Assert.Same(types, SerializationTypeCollection.LoadTypeSet(types.TypeSetIdentifier));

        Assert.True(types.TryGetTypeByNumber((int)SyntaxIdentifier.Unknown, out var numbered));
        Assert.Equal(typeof(TopLevelRecord), numbered);
        Assert.Throws<ArgumentException>(() => types.GetNumericTypeIdentifier(typeof(PlainRecord)));
        Assert.Throws<ArgumentException>(() => types.AddTypeIdentifier(typeof(PlainRecord), (int)SyntaxIdentifier.Unknown));

        Assert.True(types.TryGetTypeByString(types.GetID(typeof(PlainRecord)), out var named));
        Assert.Equal(typeof(PlainRecord), named);
        Assert.True(types.TryGetTypeByString("PlainRecord", out _));
        Assert.False(types.TryGetTypeByString("Other", out _));
    }
}
