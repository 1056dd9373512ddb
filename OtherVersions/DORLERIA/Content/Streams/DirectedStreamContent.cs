/*
 * Wraps several stream contents for the same data and forwards size, digest, source, dynamic flag
 * and stream reads to one chosen current content. Static contents bound to a repository are kept
 * in a map keyed by that repository. Each registration ranks the map by the owner's repository
 * score, pins the best entry as current, and unpins the replaced content outside the lock. An
 * instance can also be built from another one: it copies that instance's map and takes its own pin
 * on that instance's current content. The first non-null digest seen is captured, and later
 * mismatches are only logged.
 */
using DORLERIA.Interfaces;
using Common;
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;

namespace DORLERIA.Content.Streams
{
    public sealed class DirectedStreamContent : StreamContentBase, DORLERIA.Streams.IDirectedStreamContent
    {
        /// <summary>
        /// First non-null digest seen; a later, differing digest is logged but never replaces it.
        /// The OriginalDigest property reads Current, not this field.
        /// </summary>
        private byte[] _originaldigest;
        /// <summary>
        /// Keyed by repository object, so a later content for the same repository replaces the
        /// earlier one. Access is guarded by _lockobj after construction.
        /// </summary>
        private readonly Dictionary<object, IStreamContent> _repositorymap;
        /// <summary>
        /// Set by every accepted constructor case, so Current is in place once construction
        /// succeeds.
        /// </summary>
        private IStreamContent _current;

        public IStreamContent Current => _current;

        public override long? FileSize => Current.FileSize;

        public override byte[] OriginalDigest => Current.OriginalDigest;

        private DORLERIA.Streams.IDirectedStreamOwner Owner { get; }

        public override string Source
        { get => Current.Source; }

        public override bool IsDynamic => Current.IsDynamic;

        /// <summary>
        /// Falls back to the base slot when there is no current content or the current content has
        /// no repository.
        /// </summary>
        public override Object SelectedRepository => _current?.SelectedRepository ?? base.SelectedRepository;

        /// <summary>
        /// Returns a snapshot copy, so callers can enumerate while registration changes the map.
        /// This read takes the lock.
        /// </summary>
        public IEnumerable<IStreamContent> Items => GetUndirectedContents();

        public DORLERIA.Streams.IPendingWrite PendingWrite { get; set; }
 
        private readonly object _lockobj = new object();

        /// <summary>
        /// Null and unlisted content types reach the default branch and throw.
        /// </summary>
        public DirectedStreamContent(DORLERIA.Streams.IDirectedStreamOwner owner, IStreamContent argument)
        {
            this.Owner = owner ?? throw new ArgumentNullException();
            _repositorymap = new Dictionary<object, IStreamContent>();

            Trace("ctor [" + argument + "] ...");

            switch (argument)
            {
                case DirectedStreamContent directed:

                    this.ConstructFromDirectedContent(directed);
                    break;

                case DORLERIA.Streams.IDynamicStreamContent dynamic:

                    // Dynamic content becomes current but never enters the map. Any later
                    // repository-bound registration therefore produces a candidate that differs
                    // from it and replaces it.
                    ValidateAndCaptureDigest(argument);
                    _current = argument;
                    _current.Pin(this);
                    break;

                case StaticStreamContent staticc:

                    // Static content is pinned as current, like the dynamic case. It is entered
                    // into the map only when it already has a selected repository.
                    ValidateAndCaptureDigest(staticc);
                    CaptureRepositoryBinding(staticc);
                    _current = staticc;
                    _current.Pin(this);
                    break;

                default:

                    throw new NotImplementedException("E3159-01: stream-content argument [" + argument + "] to DSC was not accepted.");
            }
        }

        public override string ToString() => GetType().Name + "(" + ID.ToString() + ")";

        /// <summary>
        /// Lists the current content, then each map entry with its content and the owner's present
        /// score for its repository.
        /// </summary>
        public string ToDebugString()
        {
            return "- current    " + _current + "\n" + 
                _repositorymap.Select(p => ("- mapped     " + (p.Key).ToString().SQLIDQuote().PadRight(30) +
                    "\n  - content  " + (p.Value).ToString().SQLIDQuote() + 
                    "\n  - priority " + this.GetRepositoryScore(p.Key))).ToSeparatorList("\n");
        }

        /// <summary>
        /// A null digest is ignored. A mismatch only logs a warning, and callers still go on to use
        /// the argument.
        /// </summary>
        private void ValidateAndCaptureDigest(IStreamContent argument)
        {
            if (argument.OriginalDigest == null) { }
            else if (_originaldigest == null)
            {
                _originaldigest = argument.OriginalDigest;
                this.Trace("M4968-05: digest " + DigestFormatter.To20String(_originaldigest) + " assigned.");
            }
            else if (new ByteArrayComparer().Compare(_originaldigest, argument.OriginalDigest) != 0)
            {
                Log.Warning("W2058-06: directed stream content [{0}] digest mismatch, ignore.", argument);
            }
        }

        /// <summary>
        /// Content without a selected repository is logged and dropped, so SelectCurrent can never
        /// pick it.
        /// </summary>
        private void CaptureRepositoryBinding(IStreamContent argument)
        {
            var repository = argument.SelectedRepository;

            if (repository != null)
            {
                Contract.Assert(!(argument is DORLERIA.Streams.IDynamicStreamContent));
                _repositorymap[repository] = argument;
            }
            else
            {
                Log.CreateDebug().WithSeverity(LogSeverity.Verbose).WithHeader(
                    "R3151-05: directed stream content argument [" + argument + "] was not used, repository binding was missing.")
                    .Submit();
            }
        }

        /// <summary>
        /// The copied entries are not pinned by this instance; only the other instance's current
        /// content gets a pin for this instance.
        /// </summary>
        private void ConstructFromDirectedContent(DirectedStreamContent directed)
        {
            foreach (var undirected in directed.GetUndirectedContents())
            {
                this.CaptureRepositoryBinding(undirected);
            }

            _current = directed.PinCurrent(this);
        }

        /// <summary>
        /// Reference comparison against the owner passed to the constructor.
        /// </summary>
        public bool IsOwner(object context) => (object) this.Owner == context;

        /// <summary>
        /// Validation, map update and selection run under one lock. The replaced content is
        /// unpinned after the lock is released, so its OnPinReleased runs without _lockobj held.
        /// For example, with current A from r1 (score 1), registering B for r2 (score 3) makes B
        /// current and unpins A.
        /// </summary>
        public void RegisterStaticContent(IStreamContent argument)
        {
            this.Trace("register static [" + argument + "] ...");

            argument= argument ?? throw new ArgumentNullException();
            Contract.Assert(!argument.IsDynamic);
            Contract.Assert(!(argument is DirectedStreamContent));

            IStreamContent tounpin = null;
            lock (_lockobj)
            {
                this.ValidateAndCaptureDigest(argument);
                this.CaptureRepositoryBinding(argument);
                this.SelectCurrent(out tounpin);
            }

            tounpin?.UnPin(this);
        }

        public bool HasRepository(object r)
        {
            lock(_lockobj)
            {
                return _repositorymap.ContainsKey(r);
            }
        }

        public bool TryGetRepositoryContent(object r, out IStreamContent sc)
        {
            lock(_lockobj)
            {
                return _repositorymap.TryGetValue(r, out sc);
            }
        }

        /// <summary>
        /// Returns a new list, so later registrations do not change what the caller enumerates.
        /// </summary>
        public IEnumerable<IStreamContent> GetUndirectedContents()
        {
            lock(_lockobj)
            {
                return _repositorymap.Values.ToList();
            }
        }

        public override byte[] CalculateDigest()
        {
            return Current.CalculateDigest();
        }

        public override void SetSelectedRepository(object argument)
        {
            base.SetSelectedRepository(argument);
        }

        /// <summary>
        /// Reading and pinning under one lock stops a concurrent registration from swapping current
        /// between the two steps. The requestor holds the pin until it calls UnPin with the same
        /// object.
        /// </summary>
        public IStreamContent PinCurrent(object requestor)
        {
            IStreamContent current;

            lock (_lockobj)
            {
                current = Current;
                current.Pin(requestor);
            }

            return current;
        }

        public override Stream GetContent() => Current.GetContent();

        /// <summary>
        /// Called only inside the lock in RegisterStaticContent. Scores are asked from the owner on
        /// every call, and an empty map leaves current unchanged. OrderByDescending is stable, so
        /// entries with equal scores keep dictionary enumeration order. Example: with r1 scoring
        /// 0.5 and r2 scoring 2.0, r2's content is chosen.
        /// </summary>
        private void SelectCurrent(out IStreamContent tounpin)
        {
            tounpin = null;

            var candidate = _repositorymap.OrderByDescending(e => this.GetRepositoryScore(e.Key))
                .Select(e => e.Value).FirstOrDefault();

            if (candidate != null && candidate != _current)
            {
                if (_current != null)
                {
                    tounpin = _current;
                }

                _current = candidate;
                _current.Pin(this);
                this.Trace("selected [" + _current + "].");
            }
        }

        private double GetRepositoryScore(object repository)
        {
            return this.Owner.GetRepositoryScore(repository);
        }
    }
}
