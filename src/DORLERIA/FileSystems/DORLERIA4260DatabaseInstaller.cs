/*
 * Runs the DORLERIA database schema installation at most once per connection string and remembers
 * the outcome. Install takes or creates an entry in a shared static map under a lock, then reads
 * the entry's lazy result, which runs InstallWork outside the lock. A failed install removes its
 * entry so a later call retries, and Clear drops every entry so the next Install runs the work
 * again.
 */
using DORLERIA.Database;
using Common;
using Common.Data;
using System;
using System.Collections.Generic;

namespace DORLERIA.FileSystems
{
    public static class DORLERIA4260DatabaseInstaller
    {
        /// <summary>
        /// Pairs a binding with its deferred install result; the Lazy uses its default thread-safe
        /// mode, so concurrent callers sharing an entry wait for one InstallWork run.
        /// </summary>
        private class CsEntry
        {
            private readonly Lazy<SqlSchemaInstallerResult> _result;

            public DatabaseBinding Binding { get; }
            public SqlSchemaInstallerResult InstallResult => _result.Value;

            public CsEntry(DatabaseBinding binding)
            {
                Binding = binding;
                _result = new Lazy<SqlSchemaInstallerResult>(() => DORLERIA4260DatabaseInstaller.InstallWork(Binding));
            }
        }

        /// <summary>
        /// Keyed by connection string only: bindings with the same connection string share one
        /// entry even if their other settings differ.
        /// </summary>
        private static readonly Dictionary<string, CsEntry> _installmap = new Dictionary<string, CsEntry>();
        private static bool Verbose => ClassTrace.IsTraceEnabled(typeof(DORLERIA4260DatabaseInstaller));

        private static void Trace(bool condition, LogSeverity severity, string message, params object[] data)
        {
            if (condition)
            {
                Log.Create(severity)
                    .WithHeader($"[{nameof(DORLERIA4260DatabaseInstaller),-30}] {message}")
                    .WithData(data)
                    .Submit();
            }
        }

        /// <summary>
        /// Returns true once the install for this connection string has completed, now or earlier,
        /// and false with a warning when the binding has no schema host type; install failures
        /// propagate.
        /// </summary>
        public static bool Install(DatabaseBinding binding)
        {
            var retval = false;

            if (null != binding.SchemaHostType)
            {
                var entry = GetEntry(binding);
                SqlSchemaInstallerResult sir;
                try
                {
                    sir = entry.InstallResult;
                }
                catch
                {
                    // A Lazy built from a factory caches the exception it threw, so without this
                    // removal every later call would rethrow the same failure; ReferenceEquals
                    // keeps it from discarding a newer entry created after a Clear.
                    lock (_installmap)
                    {
                        if (_installmap.TryGetValue(binding.ConnectionString, out var current) && ReferenceEquals(current, entry))
                        {
                            _installmap.Remove(binding.ConnectionString);
                        }
                    }
                    throw;
                }

                retval = true;
            }
            else
            {
                Trace(true, LogSeverity.Warning, $"M4820-13: schema host unavailable for provider {binding.Provider}.");
            }

            return retval;
        }

        public static void Clear()
        {
            lock (_installmap)
            {
                _installmap.Clear();
            }
        }

        private static SqlSchemaInstallerResult InstallWork(DatabaseBinding binding)
        {
            SqlSchemaInstallerResult retval;
            try
            {
                var host = DbConnectionFactory.GetSchemaHost(binding);
                var installer = new SqlSchemaInstaller(host);

                retval = installer.Install(new DORLERIADatabaseSchema());

                Trace(Verbose, LogSeverity.Trace, "M4260-11: schema validation completed:", retval.ToDebugString());
            }
            catch (Exception x)
            {
                Trace(true, LogSeverity.Warning, "W5011-02: schema validation error:", binding.ToDebugString(), x);
                throw x.PreserveStackTrace();
            }
            return retval;
        }

        private static CsEntry GetEntry(DatabaseBinding binding)
        {
            var cstring = binding.ConnectionString;
            CsEntry retval;

            // Only the lookup and insert are locked; the install runs later, when InstallResult is
            // read, so different connection strings can install concurrently.
            lock (_installmap)
            {
                if (false == _installmap.TryGetValue(cstring, out retval))
                {
                    retval = new CsEntry(binding);
                    _installmap.Add(cstring, retval);
                }
            }

            return retval;
        }
    }
}
