using Common;
using Common.ParserFramework;
using Common.ParserFramework.Actions;
using Common.ParserFramework.Actions.Expressions;
using Common.ParserFramework.Actions.Statements;
using Common.ParserFramework.Abstract;
using Common.ParserFramework.Exceptions;
using Common.ParserFramework.Persisted;
using Common.Tokenization;
using Common.Tokenization.RuleSets;
using Common.Tokens;
using QUASADEX.Language;
using Xunit;

namespace DRATAVELHostProgram.Tests.CommonParserFramework;

public abstract class TestCredentialCommand
{
}

[SyntaxSpecification(@"
    general-string . Name = $ .
    [ AS identifier . Actor = $ . ]
")]
public class TestCredentialOpenCommand : TestCredentialCommand
{
    public string Name, Actor;
}

[SyntaxSpecification(@"
    general-string . Name = $ .
")]
[CommandSelectionPriority(9)]
public class TestCredentialCreateStaticCommand : TestCredentialCommand
{
    public string Name;
}

[SyntaxSpecification(@"
    general-string . Names = 1, 2 .
")]
public class TestCredentialPairCommand
{
    public object[] Names;
}

[SyntaxSpecification(@"
    general-string . Name = $ .
")]
[SyntaxTokenizer(typeof(CFSLRuleSet))]
public class TestCredentialReadCommand
{
    public string Name;
}

public class SyntaxParserTests
{
    [Fact]
    public void ParsesTypeSetTextIntoItsDescriptorAndWritesItBack()
    {
        var parser = new CommandTypeSetParser();

        var descriptor = parser.ParseTypeSetDescriptor("TYPESET \"k\" 3 { 5 a b 6 QUASADEX.Commands.X 'q r' }");

        Assert.Equal("k", descriptor.Key);
        Assert.Equal(3, descriptor.Version);
        Assert.Equal(new[] { 5, 6 }, descriptor.Descriptors.Select(d => d.Number));
        Assert.Equal(new[] { "a", "b" }, descriptor.Descriptors[0].Names);
        Assert.Equal(new[] { "QUASADEX.Commands.X", "q r" }, descriptor.Descriptors[1].Names);
        Assert.Equal(2, parser.ParseTypeSetDescriptor(parser.UnParse(descriptor)).Descriptors.Count);
    }

    private static SyntaxParser CreateCredentialParser()
    {
        var cache = new ProductionCache();
        cache.LoadTypes(typeof(TestCredentialCommand), typeof(TestCredentialOpenCommand), typeof(TestCredentialCreateStaticCommand));
        return new SyntaxParser(cache, typeof(TestCredentialCommand));
    }

    [Fact]
    public void LeadingWordsSelectTheCompletelyNamedClassElseTheLowestPriority()
    {
        var open = Assert.IsType<TestCredentialOpenCommand>(CreateCredentialParser().Parse("test credential open k AS me"));
        Assert.Equal(("k", "me"), (open.Name, open.Actor));

        Assert.Equal("k", Assert.IsType<TestCredentialCreateStaticCommand>(CreateCredentialParser().Parse("test credential k")).Name);
    }

    [Fact]
    public void RejectsTextOutsideTheSyntax()
    {
        Assert.Throws<SyntaxParsingException>(() => CreateCredentialParser().Parse("test credential open k = 1"));
        Assert.Throws<ClassSelectionException>(() => CreateCredentialParser().Parse("bogus k"));
    }

    [Fact]
    public void AnAssignmentTakesTheWholeListAfterIt()
    {
        var cache = new ProductionCache();
        cache.LoadTypes(typeof(TestCredentialPairCommand));

        var pair = Assert.IsType<TestCredentialPairCommand>(new SyntaxParser(cache, typeof(TestCredentialPairCommand)).Parse("test credential pair k"));

        Assert.Equal(new[] { "1", "2" }, pair.Names.Select(n => ((Token)n).Value));
    }

    [Fact]
    public void AListsLastValueTakesTheConcatenationAfterIt()
    {
        var assignment = Assert.IsType<PropertyAssignment>(new RuleActionParser().Parse(new TokenReader().Read("Names = 1, 2 + 3")));

        Assert.IsType<Concat>(Assert.IsType<ValueList>(assignment.Value).Values.Last());
    }

    [Fact]
    public void ALoadedTerminalTransitionWithAValueMatchesOnlyItsTokenKind()
    {
        var transition = new PersistedTransition(TransitionKind.Terminal, null, TokenKind.Identifier, "open");

        Assert.True(transition.Match(new Identifier("open")));
        Assert.False(transition.Match(new GeneralString("open")));
    }

    [Fact]
    public void ParsesTokensReadBeforehandForAClassWithItsOwnTokenizer()
    {
        var cache = new ProductionCache();
        cache.LoadTypes(typeof(TestCredentialReadCommand));

        var tokens = new TokenReader().Read("test credential read k");

        Assert.Equal("k", Assert.IsType<TestCredentialReadCommand>(new SyntaxParser(cache, typeof(TestCredentialReadCommand)).Parse(tokens)).Name);
    }
}
