/*
 * Issues short activation codes for users and later checks a code against a caller-supplied
 * context object. Each user has one Entry, keyed by normalized name in _subscribers.
 * RegisterContext also indexes the same Entry by its context in _contexts, and that second index
 * is the one ValidateActivationCode reads. LookupContext reads by name and deletes entries it
 * finds expired. Every read and write of both dictionaries happens under the inherited Lock, so
 * the two indexes change together. Options are read once, in the constructor, from an app setting
 * named after the class.
 */
using QUASADEX.Commands;
using QUASADEX.Diagnostics;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Handles;
using QUASADEX.Identity.Abstract;
using QUASADEX.StereoTypes;

using Common;

using System;
using System.Collections.Generic;

namespace QUASADEX.Identity.Manager
{
    /// <summary>
    /// HostActivationManager is a handle that manages the activation process.
    /// </summary>
    public class HostActivationManager : Handle, global::Security.IActivationManager, IHostActivationManager
    {
        #region Fields

        /// <summary>
        /// One Entry per normalized user name. The same Entry objects are shared with _contexts, so
        /// changes made through either index are seen by both.
        /// </summary>
        private readonly Dictionary<string, Entry> _subscribers;

        /// <summary>
        /// Maps a context object to its Entry using the context's own equality. Only
        /// RegisterContext adds to it, and only for a non-null context.
        /// </summary>
        private readonly Dictionary<object, Entry> _contexts;

        #endregion

        #region Constructors

        /// <summary>
        /// HostActivationManager is a handle that manages the activation process.
        /// </summary>
        public HostActivationManager(IExecutionTarget target) : base(target)
        {
            _subscribers = new();
            _contexts = new();
            
            // Runs after both dictionaries exist. The warning it may log formats this instance
            // through ToString.
            LoadOptions(target);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Read on every use, so a change to the trace flag affects the next RegisterContext call.
        /// </summary>
        protected bool ShowActivation => ClassTrace.IsTraceEnabled(typeof(ActivationTraceFlag));

        #endregion

        #region Methods - Overloads

        /// <summary>
        /// ToString() returns the type name.
        /// </summary>
        public override string ToString() => this.GetType().Name;

        private void Trace(string message) => Log.Debug("[{0,-30}] {1}", this, message);

        #endregion

        #region Methods

        /// <summary>
        /// GetKind() returns the handle's StereoType.
        /// </summary>
        public override StereoType GetKind()
        {
            return new HostActivationManagerStereoType();
        }

        /// <summary>
        /// CreateActivationCode() creates a new activation code for the named user.
        /// </summary>
        public string CreateActivationCode(string name)
        {
            string code;

            // Normalizing here means " Bob " and "bob" resolve to the same Entry.
            name = NormalizeName(name);

            lock (Lock)
            {
                if (!_subscribers.TryGetValue(name, out Entry entry))
                {
                    entry = new Entry(name);
                    // A new entry has no context and the default Expires (DateTime.MinValue).
                    // LookupContext therefore treats it as expired until RegisterContext sets a
                    // real expiry.
                    _subscribers.Add(name, entry);
                }

                // Overwrites any earlier code. If this entry is already indexed by a context,
                // ValidateActivationCode compares against this new value from now on.
                entry.AC = GenerateActivationCode();
                code = entry.AC;
            }

            return code;
        }

        /// <summary>
        /// QueryLastActivationCode() returns the last activation code for the named user.
        /// </summary>
        public string QueryLastActivationCode(string name)
        {
            string code;

            name = NormalizeName(name);

            lock (Lock)
            {
                if (_subscribers.TryGetValue(name, out Entry entry))
                {
                    code = entry.AC;
                }
                else
                {
                    code = null;
                }
            }

            return code;
        }

        /// <summary>
        /// RegisterContext() registers the activation context of the named user.
        /// </summary>
        public void RegisterContext(string name, string ac, object context, double duration)
        {
            name = NormalizeName(name);

            lock (Lock)
            {
                if (!_subscribers.TryGetValue(name, out Entry entry))
                {
                    entry = new Entry(name);
                    _subscribers.Add(name, entry);
                }

                // Removes this entry's previous context key before the new context is stored, so
                // each entry is indexed under at most one context.
                RemoveContext(entry);
                entry.Context = context;
                // For example, a duration of 600 sets Expires 600 seconds after now. A negative
                // duration sets a time that is already past, so the code counts as expired
                // straight away.
                entry.Expires = DateTime.UtcNow.AddSeconds(duration);
                // The caller's code replaces whatever CreateActivationCode stored for this name.
                entry.AC = ac;

                if (ShowActivation)
                {
                    Log.Information("M2250-15: user " + name + " activation code expires in " + (entry.Expires - DateTime.UtcNow).TotalSeconds.ToString("0.000") + " seconds.");
                }

#pragma warning disable CS8714

                // A null context is not indexed, so ValidateActivationCode cannot find this entry
                // by context. An earlier context key for this entry is removed above.
                if (context != null)
                {
                    // The indexer overwrites. If another entry held this context, that entry loses
                    // the index, and its own RemoveContext later leaves this mapping alone.
                    _contexts[entry.Context] = entry;
                }
#pragma warning restore CS8714
            }
        }
        
        /// <summary>
        /// LookupContext() returns the context as known by the name supplied.
        /// </summary>
        public object LookupContext(string name)
        {
            object context;

            name = NormalizeName(name);

            lock (Lock)
            {
                if (_subscribers.TryGetValue(name, out Entry entry))
                {
                    // The comparison is inclusive, which matches Entry.IsExpired: an entry whose
                    // Expires equals now still counts as live.
                    if (DateTime.UtcNow <= entry.Expires)
                    {
                        context = entry.Context;
                    }
                    else
                    {
                        // we lazy delete.
                        _subscribers.Remove(name);
                        // Removes the entry from both indexes, so ValidateActivationCode can no
                        // longer find it by context either.
                        RemoveContext(entry);

                        context = null;
                    }
                }
                else
                {
                    context = null;
                }
            }

            return context;
        }

        /// <summary>
        /// ValidateActivationCode() returns true if the activation code is valid; false otherwise.
        /// </summary>
        public bool ValidateActivationCode(object context, string activationCode)
        {
            bool valid = false;

            try
            {
                lock (Lock)
                {
                    // A null context makes Dictionary throw ArgumentNullException. The catch below
                    // handles it like any other failure and the method returns false.
                    if (!_contexts.TryGetValue(context, out Entry entry))
                    {
                        throw new ActivationException("E2554-02: activation context was not found.");
                    }

                    if (entry.IsExpired)
                    {
                        throw new ActivationException("E2554-03: activation code has expired.");
                    }

                    // The comparison ignores case, so "ab3xy" matches "AB3XY". A null stored code
                    // only matches a null argument.
                    if (!String.Equals(entry.AC, activationCode, StringComparison.InvariantCultureIgnoreCase))
                    {
                        throw new ActivationException("E2554-04: activation code is invalid.");
                    }
                }

                valid = true;
            }
            catch (Exception e)
            {
                // Every failure, including the three coded ones, ends here as a warning. The
                // caller only sees false.
                Log.Warning("{0}", "W2554-01: activation code validation failed:\n" + e.ToSummaryString());
            }

            return valid;
        }

        /// <summary>
        /// GenerateActivationCode() generates a new activation code.
        /// </summary>
        private string GenerateActivationCode()
        {
            // Keeps the first 5 characters of the base32 text of a random session identifier.
            // Nothing checks whether another user holds the same code.
            return SessionIdentifier.CreateRandom().Data.ToBase32().Substring(0, 5);
        }

        private static string NormalizeName(string name)
        {
            // A null name throws here, before any lock is taken. ToLower uses the current culture.
            return name.ToLower().Trim();
        }

        private void RemoveContext(Entry entry)
        {
            // The identity check leaves the mapping alone when the context has since been claimed
            // by another entry.
            if (entry.Context != null && _contexts.TryGetValue(entry.Context, out Entry indexed) && indexed == entry)
            {
                _contexts.Remove(entry.Context);
            }
        }

        #endregion

        #region Methods - Options

        /// <summary>
        /// IgnoreMailDeliveryFailureOptionName is the name of the "ignore-mail-delivery-failure" option.
        /// </summary>
        public const string IgnoreMailDeliveryFailureOptionName = "ignore-mail-delivery-failure";

        /// <summary>
        /// IgnoreMailDeliveryFailure property is true when the host ignores mail delivery failures.
        /// </summary>
        public bool IgnoreMailDeliveryFailure { get; private set; }

        private void LoadOptions(IExecutionTarget target)
        {
            string options = target.GetAppSetting(nameof(HostActivationManager), true);

            if (!String.IsNullOrWhiteSpace(options))
            {
                // Splits on single spaces, so "a  b" also yields an empty token, which is reported
                // as unused.
                foreach (string option in options.Split(' '))
                {
                    // Matching ignores case, so "Ignore-Mail-Delivery-Failure" also sets the flag.
                    if (IgnoreMailDeliveryFailureOptionName.Equals(option, StringComparison.InvariantCultureIgnoreCase))
                    {
                        IgnoreMailDeliveryFailure = true;
                    }
                    else
                    {
                        Log.Warning("[{0}] option {1} was not used.", this, option.Quote());
                    }
                }
            }
        }
        #endregion

        #region Entry

        /// <summary>
        /// A mutable record shared by both dictionaries. Its fields are read and written only while
        /// Lock is held.
        /// </summary>
        private class Entry
        {
            public readonly string Name;

            public string AC;
            public DateTime Expires;
            public object Context;

            public bool IsExpired => Expires < DateTime.UtcNow;

            public Entry(string name)
            {
                Name = name;
            }
        }

        #endregion
    }
}
