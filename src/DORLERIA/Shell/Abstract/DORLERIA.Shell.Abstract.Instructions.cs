/*
 * Provides the base classes that shell instructions derive from. InstructionModel lets an
 * instruction implement a synchronous Execute and still meet the asynchronous IInstruction
 * contract. InstructionModelAsync holds the verbose switch and the logging and assertion helpers,
 * and every log header it writes carries the concrete type name. ReplicationInstructionModelAsync
 * adds token parsing for a collection path plus repeated "-r" repository options. Its GetEntry
 * then turns the parsed path into an open collection entry that supports replication.
 */
using DORLERIA.Repositories;
using DORLERIA.Diagnostics;
using DORLERIA.Shell.Model;
using Common;
using Common.Collections;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using static System.Net.Mime.MediaTypeNames;
using System.IO;
using System.Net.Http.Headers;
using DORLERIA.Database;
using DORLERIA.Shell.Attributes;
using DORLERIA.Collections;
using DORLERIA.Exceptions;
using DORLERIA.Security.Data;
using DORLERIA.Configuration;
using DORLERIA.Security;
using DORLERIA.Streams;
using Security.Interfaces.Passwords;
using Security.Interfaces.Certificates;
using Security.Context;
using DORLERIA.FileSystems;
using Common.Data;
using System.Collections;
using Common.Configuration;
using System.Net.Http;

namespace DORLERIA.Shell.Abstract
{
    public abstract class InstructionModel : InstructionModelAsync
    {
        /// <summary>
        /// Derived synchronous instructions put their work here, and ExecuteAsync is the only
        /// caller shown.
        /// </summary>
        public abstract void Execute(IInstructionContext ic);

        /// <summary>
        /// Argument-style validation: a false condition becomes an ArgumentException, whereas Check
        /// raises an ApplicationException.
        /// </summary>
        protected void Required(bool condition, string message)
        {
            if (condition == false)
                throw new ArgumentException(message);
        }

        /// <summary>
        /// Because the method is async, any exception thrown by Execute is captured in the returned
        /// task instead of escaping the call directly.
        /// </summary>
        public override async Task ExecuteAsync(IInstructionContext ic)
        {
            Execute(ic);
            // Awaiting an already completed task finishes synchronously, so the whole instruction
            // runs on the caller's thread.
            await Task.FromResult(0);
        }
    }

    public abstract class InstructionModelAsync : IInstruction
    {
        /// <summary>
        /// Holds only the explicit setting, so reading Verbose can still return true while this
        /// field is false.
        /// </summary>
        private bool _verbose;

        protected static IRepositoryManager RM => RepositoryManager.Instance;

        public abstract Task ExecuteAsync(IInstructionContext ic);

        /// <summary>
        /// The setter stores the explicit flag, but the getter goes through IsVerbose. Setting
        /// false and reading back can therefore give true when tracing is on.
        /// </summary>
        public virtual bool Verbose
        {
            get => IsVerbose();
            set => _verbose = value;
        }

        protected bool ShowWarnings => Verbose || ClassTrace.IsTraceEnabled(typeof(DORLERIAWarningsTraceFlag));

        /// <summary>
        /// Three sources turn verbosity on: the explicit flag, the global instruction-verbose trace
        /// flag, and tracing enabled for the concrete runtime type (GetType, not the base class).
        /// </summary>
        protected virtual bool IsVerbose()
        {
            return _verbose || ClassTrace.IsTraceEnabled(typeof(DORLERIAInstructionVerboseTraceFlag)) ||
                   ClassTrace.IsTraceEnabled(GetType());
        }

        /// <summary>
        /// Writes the field directly, bypassing any override of the virtual Verbose setter.
        /// </summary>
        protected void SetVerbose(bool verbose)
        {
            _verbose = verbose;
        }

        /// <summary>
        /// Log headers format this instance with "{0,-30}", so the type name is left-aligned and
        /// padded to 30 characters.
        /// </summary>
        public override string ToString()
        {
            return GetType().Name;
        }


        /// <summary>
        /// When the condition is false, no log entry is built at all. Otherwise the header reads
        /// "[TypeName padded] message" and the extra values are attached as data.
        /// </summary>
        protected void Trace(bool condition, LogSeverity severity, string message, params object[] data)
        {
            if(condition)
                Log.Create(severity)
                    .WithHeader("[{0,-30}] {1}", this, message)
                    .WithData(data)
                    .Submit();
        }

        /// <summary>
        /// Shorthand that logs at Debug severity.
        /// </summary>
        protected void Trace(bool condition, string message, params object[] data)
        {
            if (condition)
                Trace(condition, LogSeverity.Debug, message, data);
        }

        /// <summary>
        /// Same header layout as Trace, but always submitted as a warning.
        /// </summary>
        protected void Warning(bool condition, string message, params object[] data)
        {
            if(condition)
                Log.CreateWarning()
                    .WithHeader("[{0,-30}] {1}", this, message)
                    .WithData(data)
                    .Submit();
        }

        /// <summary>
        /// With no message, the default text names the failing instruction through ToString.
        /// </summary>
        protected void Check(bool condition, string message = null)
        {
            if (condition == false)
                throw new ApplicationException(message ?? $"M4940-05: instruction [{this}] check error.");
        }
    }

    public abstract class ReplicationInstructionModelAsync : InstructionModelAsync
    {
        #region Methods

        /// <summary>
        /// Two-state token parser. In state 1, a token starting with "-" is an option and any other
        /// token is the collection path. After "-r", state 2 takes the next token as a repository
        /// locator and returns to state 1. Example: "docs -r a -r b" gives Affected "docs" and
        /// Repositories [a, b]. A trailing "-r" with nothing after it ends the loop without adding
        /// anything.
        /// </summary>
        protected static T Parse<T>(IEnumerable<string> tokens) where T : ReplicationInstructionModelAsync, new()
        {
            var state = 1;
            var result = new T();

            foreach (var t in tokens)
            {
                if (state == 1)
                {
                    switch (t)
                    {
                        case var token when token.StartsWith("-"):
                            switch (t)
                            {
                                case "-r":
                                    state = 2;
                                    break;

                                default:
                                    throw new ArgumentException($"E4522-07: option {t.Quote()} was not accepted.");

                            };
                            break;

                        // Only the first non-option token is accepted as the collection; the case
                        // guard relies on Affected still being null.
                        case var token when result.Affected is null:
                            result.Affected = new PathSpecModel(t, false);
                            break;

                        default:
                            throw new ArgumentException("E4522-08: collection was already specified.");
                    }
                }
                else if(state == 2)
                {
                    // The locator is resolved while parsing, so an unresolvable repository fails
                    // here rather than at execution.
                    result.Repositories.Add(RepositoryManager.Instance.GetRepositoryLocator(t));

                    state = 1;
                }
            }

            return result;
        }

        /// <summary>
        /// returns the affected instance by the replication instruction.
        /// </summary>
        protected ICollectionManagerEntry GetEntry(IInstructionContext ic)
        {
            // Rejects both a missing path and a path marked local before any collection lookup.
            if (Affected is null || Affected.IsLocal)
                throw new ArgumentException("E4522-52: collection not specified.");

            // Any result that is not an ICollectionManagerEntry, including null, is reported as
            // not found.
            if (ic.Collections.OpenCollection(Affected.Segments, false) is ICollectionManagerEntry entry == false)
                throw new FileNotFoundException($"E4522-09: collection {Affected.FileName.Quote()} not found.");

            // The replication object is only type-checked here; callers receive the entry and must
            // read its Replication again themselves.
            if(entry.Replication is IFileSystemReplication replication == false)
                throw new NotSupportedException($"E5175-15: collection {Affected.FileName.Quote()} does not support replication.");

            return entry;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Set by Parse from the single non-option token; stays null if none was given.
        /// </summary>
        public PathSpecModel Affected { get; set; }
        /// <summary>
        /// Filled in "-r" order by Parse.
        /// </summary>
        public OrderedSet<IRepositoryLocator> Repositories { get; } = new OrderedSet<IRepositoryLocator>();

        #endregion
    }
}
