/*
 * Builds a DAVContext for one HTTP request. The With* methods store arguments and return this, so
 * calls can be chained. The binding, selector, If condition and path are each resolved lazily on
 * first use and then cached. With* calls therefore only take effect if made before CreateContext,
 * which reads all four values, and further contexts from the same factory reuse those cached
 * values.
 */
namespace Communication.Server.DAV.Factory;

using System;
using System.Linq;
using System.Web;
using Abstract;
using Common;
using Interfaces;
using Interfaces.DAV;

public class DAVContextFactory: DAVObjectBase
{
    private string _pathargument;
    private object _bindingargument;
    private readonly Lazy<IDAVFileSystemBinding> _binding;
    private readonly Lazy<IDAVActionSelector> _selector;
    private readonly Lazy<DAVCondition> _condition;
    private IWebBrowserSession _sessionargument;
    private IDAVActionSelector _customselector;
    private readonly Lazy<string[]> _path;

    protected HttpContextBase Context { get; }

    protected string BaseURI { get; private set; }

    protected IDAVFileSystemBinding Binding => _binding.Value;

    protected DAVCondition Condition => _condition.Value;

    protected string[] Path => _path.Value;

    protected string Prefix { get; private set; }

    private IDAVActionSelector Selector => _selector.Value;

    /// <summary>
    /// A null context is rejected immediately; everything else is validated only on first access.
    /// </summary>
    public DAVContextFactory(HttpContextBase context)
    {
        Context = context ?? throw new ArgumentNullException(nameof(context));

        _binding = new Lazy<IDAVFileSystemBinding>(ValidateBinding);
        _selector = new Lazy<IDAVActionSelector>(ValidateSelector);
        _condition = new Lazy<DAVCondition>(ValidateCondition);
        _path = new Lazy<string[]>(ValidatePath);
    }

    public DAVContextFactory WithBinding(object argument)
    {
        _bindingargument = argument;
        return this;
    }

    public DAVContextFactory WithBaseURI(string argument)
    {
        BaseURI = argument;
        return this;
    }

    public DAVContextFactory WithPath(string argument)
    {
        _pathargument = argument;
        return this;
    }

    public DAVContextFactory WithSession(IWebBrowserSession argument)
    {
        _sessionargument = argument;
        return this;
    }

    public DAVContextFactory WithSelector(IDAVActionSelector selector)
    {
        _customselector = selector;
        return this;
    }

    /// <summary>
    /// Unwraps factories in a loop, since a factory may return another factory. For example, a
    /// factory that returns a binding takes two passes. Null gives E4320-13, and any other type
    /// gives E4320-14.
    /// </summary>
    private IDAVFileSystemBinding ValidateBinding()
    {
        object value = _bindingargument;

        while (true)
        {
            if (value is IDAVFileSystemBinding binding)
            {
                return binding;
            }

            if (value is IDAVFileSystemBindingFactory factory)
            {
                value = factory.Create();
                continue;
            }

            if (value == null)
            {
                throw new ArgumentException("E4320-13: DAV binding is required.");
            }

            throw new ArgumentException("E4320-14: DAV cannot use [" + value + "].");
        }
    }

    private string[] ValidatePath()
    {
        // An explicit path set through WithPath takes precedence over the request path.
        var path = _pathargument ?? Context.Request.Path;

        if (string.IsNullOrWhiteSpace(path))
        {
            path = string.Empty;
        }

        if (path != null
            && !path.IsNormalized())
        {
            // Uses Unicode form C, as ValidateDestination in the copy/move action does, so request
            // and destination paths compare alike.
            path = path.Normalize();
        }

        // Split into segments by PathBuilder; a blank path is parsed from an empty string.
        return PathBuilder.Parse(path).ToArray();
    }

    private DAVCondition ValidateCondition()
    {
        var ifs = Context.Request.Headers["If"];

        // A missing If header yields an empty DAVCondition, so Precondition is never null. A parse
        // failure surfaces on first access to Condition.
        if (ifs != null)
        {
            var parser = new DAVConditionParser();
            return parser.Parse(ifs);
        }
        else
        {
            return new DAVCondition();
        }
    }

    /// <summary>
    /// A selector given through WithSelector replaces the default.
    /// </summary>
    private IDAVActionSelector ValidateSelector() =>
        _customselector ?? new DAVActionSelector();

    public DAVContext CreateContext()
    {
        // The host URI is built from the request URL and the Prefix segments.
        var uri = UriConverter.ConstructHostUri(
            Context.Request.Url,
            PathBuilder.Parse(Prefix),
            null
            );
        // The same binding object serves as both Binding and FileSystem.
        var ret = new DAVContext()
        {
            Context = Context,
            Binding = Binding,
            FileSystem = Binding,
            BaseURI = new Uri(uri),
            Session = _sessionargument,
            Precondition = Condition,
            Path = Path,
            };
        // The action is chosen last, because the selector receives the otherwise complete context.
        ret.Action = Selector.SelectAction(ret);
        return ret;
    }
}
