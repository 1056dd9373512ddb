/*
 * Wraps several stream contents for the same data, each keyed by the repository it is bound to,
 * and forwards size, digest, source and reads to one current content. The constructor sets the map
 * and the current content from a directed, dynamic or static argument. RegisterStaticContent adds
 * more bindings and may switch the current content to the one whose repository the owner scores
 * highest. Under a private lock it pins the new current content. It unpins the replaced one only
 * after the lock is released. The first non-null digest seen is kept as the reference, and later
 * mismatching digests are only logged.
 */
using DORLERIA.Streams;
using Common;
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;

namespace DORLERIA.Content.Streams;

/// <summary>
/// Streams requested, pre-located at construction. The stream-repository binding
/// is centralized and can be adjusted (for example, when a stream repository is
/// being removed).
/// </summary>
public sealed class DirectedStreamContent : StreamContentBase, IDirectedStreamContent, IStreamContent
{
    public IStreamContent Current => _current;

    /// <summary>
    /// Size, digest, dynamic flag, source, digest calculation and reads all forward to whichever
    /// content is current at the time of the call.
    /// </summary>
    public override long? FileSize => Current.FileSize;

    public override byte[]? OriginalDigest => Current.OriginalDigest;

    public DirectedStreamContent(IDirectedStreamOwner owner, IStreamContent argument)
    {
        Owner = owner ?? throw new ArgumentNullException();
        _repositorymap = [];

        Trace($"ctor [{argument}] ...");
        
        // The directed case is tested first, so a directed argument has its bindings merged in
        // rather than being wrapped as one content.
        switch (argument)
        {
            case DirectedStreamContent directed:
                ConstructFromDirectedContent(directed);
                break;

            case IDynamicStreamContent:
                // Dynamic content becomes current but is not put in the repository map, so a later
                // registered static content with a bound repository replaces it through
                // SelectCurrent.
                ValidateAndCaptureDigest(argument);
                _current = argument;
                _current.Pin(this);
                break;


            // Static content is bound to its repository and pinned as current, like the dynamic
            // case.
            case StaticStreamContent c:
                ValidateAndCaptureDigest(c);
                // A static content whose repository is null is logged and left out of the map, yet
                // it still becomes current.
                CaptureRepositoryBinding(c);
                _current = c;
                _current.Pin(this);
                break;
            
            default:
                throw new NotImplementedException($"E3159-01: stream-content argument [{argument}] to DSC was not accepted.");
        }
    }

    public override string ToString() => $"{GetType().Name}({ID})";

    public string ToDebugString() => $"- current    {_current}\n" + _repositorymap.Select(p => $"- mapped     {$"{p.Key}".SQLIDQuote().PadRight(30)}\n  - content  {$"{p.Value}".SQLIDQuote()}\n  - priority {GetRepositoryScore(p.Key)}").ToSeparatorList("\n");

    /// <summary>
    /// For example, if digest A is stored first and a later argument carries B, a warning is logged
    /// and A stays; arguments without a digest change nothing.
    /// </summary>
    void ValidateAndCaptureDigest(IStreamContent argument)
    {
        if (argument.OriginalDigest == null)
        {
            return;
        }
        else if (_originaldigest == null)
        {
            _originaldigest = argument.OriginalDigest;

            Trace($"M4968-05: digest {_originaldigest!.To20String()} assigned.");
        }
        else 
        {
            if (new ByteArrayComparer().Compare(_originaldigest, argument.OriginalDigest) != 0)
            {
                Log.Warning("W2058-06: directed stream content [{0}] digest mismatch, ignore.", argument);
            }
        }
    }

    void CaptureRepositoryBinding(IStreamContent argument)
    {
        // The pattern skips a null repository; a second content for the same repository overwrites
        // the earlier map entry.
        if (argument.SelectedRepository is object repository)
        {
            Contract.Assert(argument is not IDynamicStreamContent);

            _repositorymap[repository] = argument;
        }
        else
        {
            Log
                .CreateDebug()
                .WithSeverity(LogSeverity.Trace)
                .WithHeader($"R3151-05: directed stream content argument [{argument}] was not used, repository binding was missing.")
                .Submit();
        }
    }

    /// <summary>
    /// Copies the other instance's bindings. It then takes that instance's current content through
    /// PinCurrent, which pins it for this instance under the other instance's lock.
    /// </summary>
    private void ConstructFromDirectedContent(DirectedStreamContent directed)
    {
        foreach (var content in directed.GetUndirectedContents())
        {
            CaptureRepositoryBinding(content);
        }

        _current = directed.PinCurrent(this);
    }

    readonly object _lockobj = new();

    /// <summary>
    /// Compares by reference, so an equal but distinct owner object does not match.
    /// </summary>
    public bool IsOwner(object? context) => object.ReferenceEquals(Owner, context);
    
    public IPendingWrite? PendingWrite { get; set; }

    byte[]? _originaldigest;

    DORLERIA.Streams.IDirectedStreamOwner Owner { get; }

    readonly Dictionary<object, IStreamContent> _repositorymap;

    IStreamContent _current;

    public void RegisterStaticContent(IStreamContent argument)
    {
        Trace($"register static [{argument}] ...");

        argument = argument ?? throw new ArgumentNullException();

        Contract.Assert(argument.IsDynamic == false);
        Contract.Assert(argument is DirectedStreamContent == false);

        IStreamContent? toUnpin;
        lock (_lockobj)
        {
            ValidateAndCaptureDigest(argument);
            CaptureRepositoryBinding(argument);

            SelectCurrent(out toUnpin);
        }

        // Unpinning happens outside the lock, after the new current content has already been
        // pinned.
        toUnpin?.UnPin(this);
    }

    public override bool IsDynamic => Current.IsDynamic;

    public override string Source => Current.Source;

    /// <summary>
    /// Falls back to the base selection when no current content is set.
    /// </summary>
    public override object? SelectedRepository => _current?.SelectedRepository ?? base.SelectedRepository;

    public bool HasRepository(object r)
    {
        lock (_lockobj)
        {
            return _repositorymap.ContainsKey(r);
        }
    }

    public bool TryGetRepositoryContent(object r, out IStreamContent? sc)
    {
        lock (_lockobj)
        {
            return _repositorymap.TryGetValue(r, out sc);
        }
    }

    /// <summary>
    /// The copy GetUndirectedContents takes under the lock.
    /// </summary>
    public IEnumerable<IStreamContent> Items => GetUndirectedContents();

    public IEnumerable<IStreamContent> GetUndirectedContents()
    {
        lock (_lockobj)
        {
            // Returns a snapshot list so callers can enumerate it without holding the lock or
            // seeing later registrations.
            return _repositorymap.Values.ToList();
        }
    }

    public override byte[]? CalculateDigest()
    {
        return Current.CalculateDigest();
    }

    public override void SetSelectedRepository(object argument)
    {
        base.SetSelectedRepository(argument);
    }

    /// <summary>
    /// Reading and pinning under one lock keeps SelectCurrent from swapping the current content
    /// between the two steps.
    /// </summary>
    public IStreamContent PinCurrent(object requestor)
    {
        IStreamContent rc;

        lock (_lockobj)
        {
            rc = Current;
            rc.Pin(requestor);
        }

        return rc;
    }

    public override Stream GetContent() => Current.GetContent();

    /// <summary>
    /// Picks the map entry with the highest owner score. For example, with scores 0.5 and 2.0, the
    /// 2.0 entry wins. If that entry is already current, or the map is empty, nothing changes and
    /// tounpin stays null.
    /// </summary>
    void SelectCurrent(out IStreamContent? tounpin)
    {
        tounpin = null;

        var tobe = _repositorymap
            .OrderByDescending(e => GetRepositoryScore(e.Key))
            .Select(e => e.Value).FirstOrDefault();

        // The inequality check compares references, so re-registering the content that is already
        // current does not pin it again.
        if (tobe is not null && tobe != _current)
        {
            if (_current is not null)
            {
                tounpin = _current;
            }

            _current = tobe;
            _current.Pin(this);
            
            Trace($"selected [{_current}].");
        }
    }

    /// <summary>
    /// Scores come from the owner, so the choice of current content follows the owner's ranking of
    /// repositories.
    /// </summary>
    double GetRepositoryScore(object repository) => Owner.GetRepositoryScore(repository);
}
