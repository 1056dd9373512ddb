using QUASADEX.Catalog.Abstract;
using QUASADEX.Catalog.Keywords;
using QUASADEX.Commands;
using QUASADEX.Commands.Catalog.Results;
using QUASADEX.Commands.Publication.Elements;
using Common;
using Xunit;

namespace DRATAVELHostProgram.Tests.QUASADEX;

public class KeywordIndexTests
{
    private class IndexedPublication : IPublicationIndexInformation
    {
        public Stream Content => null;
        public IEnumerable<object> Items { get; set; }
        public IReadOnlyDictionary<string, long> Keywords => new Dictionary<string, long>();
    }

    private class KeywordPublications : IKeywordPublications
    {
        public IEnumerable<IPublicationIndexInformation> Publications { get; set; }
    }

    [Fact]
    public void GeneratedIndexFindsItsPublicationByKeywordInAnyCase()
    {
        var alpha = new IndexedPublication { Items = new object[] { new PublicationKeyElement("p1") } };
        var beta = new IndexedPublication { Items = new object[] { new PublicationKeyElement("p2") } };
        var encoded = new KeywordIndexGenerator().WithIndex(new Dictionary<string, IKeywordPublications>
        {
            ["Alpha"] = new KeywordPublications { Publications = new[] { alpha } },
            ["beta"] = new KeywordPublications { Publications = new[] { beta, alpha } },
        }).Encode();

        var index = new KeywordIndexParser().WithCatalogContainer(new CatalogResultItem()).Load(encoded.Data);

        var found = Assert.Single(index.Search("ALPHA"));
        Assert.Equal("p1".ToSHA256(), found.PublicationKey.Data);
        Assert.Equal(2, index.Search("beta").Count());
        Assert.Empty(index.Search("gamma"));
    }

    [Fact]
    public void KeywordsDifferingOnlyInCaseShareOneEntry()
    {
        var alpha = new IndexedPublication { Items = new object[] { new PublicationKeyElement("p1") } };
        var beta = new IndexedPublication { Items = new object[] { new PublicationKeyElement("p2") } };
        var encoded = new KeywordIndexGenerator().WithIndex(new Dictionary<string, IKeywordPublications>
        {
            ["Tag"] = new KeywordPublications { Publications = new[] { alpha } },
            ["tag"] = new KeywordPublications { Publications = new[] { beta, alpha } },
        }).Encode();

        var index = new KeywordIndexParser().WithCatalogContainer(new CatalogResultItem()).Load(encoded.Data);

        Assert.Equal(2, index.Search("TAG").Count());
    }

    [Fact]
    public void ParserLoadingASecondIndexReadsItsOwnPublications()
    {
        byte[] Encode(string keyword, string key) => new KeywordIndexGenerator().WithIndex(new Dictionary<string, IKeywordPublications>
        {
            [keyword] = new KeywordPublications { Publications = new[] { new IndexedPublication { Items = new object[] { new PublicationKeyElement(key) } } } },
        }).Encode().Data;
        var parser = new KeywordIndexParser().WithCatalogContainer(new CatalogResultItem());
        parser.Load(Encode("first", "p1"));

        var found = Assert.Single(parser.Load(Encode("second", "p2")).Search("second"));

        Assert.Equal("p2".ToSHA256(), found.PublicationKey.Data);
    }
}
