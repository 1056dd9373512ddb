using Common;
using Communication.Interfaces;
using Xunit;

namespace DRATAVELHostProgram.Tests.Common;

public interface ITestGreeter
{
}

public interface ITestUnimplemented
{
}

[ObjectFactory(-1)]
public class FallbackGreeter : ITestGreeter
{
}

[ObjectFactory(5)]
public class PreferredGreeter : ITestGreeter
{
    public PreferredGreeter()
    {
    }

    public PreferredGreeter(string name)
    {
        Name = name;
    }

    public string Name { get; }
}

public class ObjectFactoryTests
{
    public ObjectFactoryTests()
    {
        ObjectFactorySetup.LoadAssemblies();
        ObjectFactorySetup.LoadOwnAssembly();
        ObjectFactorySetup.Install();
    }

    [Fact]
    public void CreatesTheInstalledImplementationOfAnInterface()
    {
        // As CookieWebSessionBinder asks for its CORS support.
        Assert.True(ObjectFactory.TryCreateInstance<ICORSWebHandlerSupport>(out var cors));
        Assert.Equal("CORSWebHandlerSupport", cors.GetType().Name);
        Assert.NotSame(cors, ObjectFactory.CreateInstance<ICORSWebHandlerSupport>());
        Assert.Same(ObjectFactory.GetService<ICORSWebHandlerSupport>(), ObjectFactory.GetService<ICORSWebHandlerSupport>());
    }

    [Fact]
    public void HighestPriorityWinsAndArgumentsReachTheConstructor()
    {
        ObjectFactory.CreateInstance(out ITestGreeter greeter, "ann");
        Assert.Equal("ann", Assert.IsType<PreferredGreeter>(greeter).Name);
        Assert.False(ObjectFactory.TryCreateInstance<ITestUnimplemented>(out _));
        Assert.Throws<System.NotSupportedException>(() => ObjectFactory.CreateInstance<ITestUnimplemented>());
    }

    [Fact]
    public void ResolvesPartialAndOutdatedTypeNames()
    {
        Assert.Equal(typeof(DynamicTypeSet), PartialTypeResolver.Resolve("Common.DynamicTypeSet, Common, Version=1.0.0.0"));
        Assert.Equal(typeof(PreferredGreeter), PartialTypeResolver.Resolve("PreferredGreeter"));
        Assert.False(PartialTypeResolver.TryResolve("DynamicTypeSet", new[] { typeof(TypeCollection) }, out _));
        Assert.Throws<System.TypeLoadException>(() => PartialTypeResolver.Resolve("No.Such.Type"));
    }
}
