/*
 * Probes which database drivers can be used and registers each available one with
 * DbConnectionFactory. Each candidate resolves its connection, schema host and installer types and
 * runs the installer if there is one. It then registers a factory that creates, configures and
 * opens a connection of its type. DetectDrivers runs detection through a Lazy, so only the first
 * call probes the candidates and later calls read the cached result. A candidate that throws is
 * skipped, and a warning is logged when Verbose is set.
 */
using Common.Data;
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Data.SqlClient;

namespace Common.Data;

public static class DbProviderDetector
{
    /*--------------------------------------------------------------------------
      DATABASE DRIVERS
     */
    class DriverCandidate
    {
        public string Provider;
        public string DisplayName;
        public string AssemblyName;
        public string ConnectionClassName;
        public string? SchemHostClassName;
        public bool UseGAC;
        public bool MayBeInline;
        public string? InstallerClassName;

        public bool TryDetect()
        {
            bool available = false;

            // Any failure while resolving, installing or registering lands in the catch and only
            // yields false, so one missing driver does not stop detection of the others.
            try {
                Type? connectiontype = null, schemahosttype = null, installertype = null;
                (connectiontype, schemahosttype, installertype) = GetDriverRuntimeTypes();

                if (null == connectiontype)
                    throw new NotSupportedException($"E4887-22: database provider {Provider.Quote()} connection class  {ConnectionClassName.SQLIDQuote()} was not specified.");

                // A failed installation is reported by TryInstall's own warning and becomes an
                // exception here, so the provider is not registered.
                if (null != installertype)
                    if (!TryInstall(installertype))
                        throw new NotSupportedException($"M5013-08: database provider {Provider.Quote()} installation unsuccessful.");

                // A missing schema host does not block registration. GetSchemaHost then throws for
                // this provider.
                if (null == schemahosttype) {
                    if (Verbose)
                        Warning($"M5013-08: database provider {Provider.Quote()} schema installer unavailable.");
                }

                // The lambda captures connectiontype, so each registered factory builds
                // connections of its own driver type.
                DbConnectionFactory.RegisterProvider(Provider, connectiontype, schemahosttype, connectionstring => CreateConnection(connectiontype, connectionstring));
                available = true;
            }
            catch (Exception x) {
                if (Verbose)
                    Warning($"W4887-21: database provider {Provider.Quote()} is NOT available: {x.Message}", x);
            }

            return available;
        }

        protected virtual (Type, Type?, Type?) GetDriverRuntimeTypes()
        {
            // Assembly.Load throws when the assembly is absent, and TryDetect reports that as an
            // unavailable driver. GetType returns null for a missing class, which the connection
            // check turns into an error.
            var assembly = Assembly.Load(AssemblyName);
            Type connectiontype = assembly.GetType(ConnectionClassName);
            Type? schemahosttype = SchemHostClassName is not null ? assembly.GetType(SchemHostClassName) : null;
            Type? installertype = InstallerClassName is not null ? assembly.GetType(InstallerClassName) : null;

            return (connectiontype, schemahosttype, installertype);
        }

        protected virtual bool TryInstall(Type installertype)
        {
            bool success = false;

            try {
                var instance = Activator.CreateInstance(installertype);
                // Install is looked up on the runtime type and invoked without arguments; its
                // return value is not used.
                var miInstall = instance.GetType().GetMethod("Install");

                if (miInstall is not null) {
                    miInstall.Invoke(instance, Array.Empty<object>());
                    success = true;
                }
                else
                    throw new ArgumentException("E5141-05: installer specified but Install() method was not found.");


            }
            catch (Exception x) {
                Log.CreateWarning().WithHeader($"W5141-04: database provider {Provider.Quote()} installation failed:").WithExceptionData(x).Submit();
            }

            return success;
        }
    }

    class MsSqlDriverCandidate: DriverCandidate
    {
        protected override (Type,Type?,Type?) GetDriverRuntimeTypes()
        {
            // SqlClient is referenced directly, so this candidate needs no assembly lookup and no
            // installer.
            return (typeof(SqlConnection), typeof(MsSqlSchemaHost), null);
        }
    }

    class VdbDriverCandidate: DriverCandidate
    {
        protected override (Type, Type?, Type?) GetDriverRuntimeTypes()
        {
            (Type, Type?, Type?) retvalue;

            try {
                // If the named assembly cannot be loaded, the same class names go through
                // Type.GetType instead. For names without an assembly part, that searches the
                // calling assembly and the core library.
                retvalue = base.GetDriverRuntimeTypes();
            }
            catch (Exception) {
                // try inline installer only if the standard detection fails
                retvalue = (Type.GetType(ConnectionClassName),
                            Type.GetType(SchemHostClassName),
                            Type.GetType(InstallerClassName));
            }
            return retvalue;
        }
    }

    class PgSqlDriverCandidate: DriverCandidate
    {
        protected override (Type, Type?, Type?) GetDriverRuntimeTypes()
        {
            // Loads Npgsql by name (throws when it is absent); its connections run through
            // PgSqlConnection, which gives procedure calls the SqlClient behaviour.
            base.GetDriverRuntimeTypes();
            return (typeof(PgSqlConnection), typeof(PgSqlSchemaHost), null);
        }
    }

    /// <summary>
    /// Candidates are probed in this order. MSSQL is also the provider GetBinding falls back to
    /// when none is named.
    /// </summary>
    static readonly DriverCandidate[] Candidates = new DriverCandidate[] {
        new MsSqlDriverCandidate { Provider = "MSSQL", DisplayName = "Microsoft SQL Server", UseGAC = true },
        new VdbDriverCandidate { Provider = "VDB", DisplayName = "SQL2DB", AssemblyName = "sql2db.engine", ConnectionClassName = "SQL2DB.Client.VdbConnection", SchemHostClassName = "SQL2DB.Client.VdbSchemaHost", InstallerClassName = "SQL2DB.Client.VdbLibraryInstaller", MayBeInline = true },
        new PgSqlDriverCandidate { Provider = "PGSQL", DisplayName = "PostgreSQL", AssemblyName = "Npgsql", ConnectionClassName = "Npgsql.NpgsqlConnection" },
    };

    public static bool Verbose { get; set; }

    public static void DetectDrivers()
    {
        // Reading Value runs ValidateDrivers on the first call only; the discard just forces that.
        _ = _driversdetected.Value;
    }

    static IEnumerable<DriverCandidate> ValidateDrivers()
    {
        var available = Candidates.Where(c => c.TryDetect()).ToList();

        // The list of available drivers is logged only when Verbose is set, while the warning that
        // none are available is always logged.
        if (available.Any())
            Trace(Verbose, LogSeverity.Information, $"M5141-07: database drivers available: {available.Select(c => c.Provider).ToSeparatorList()}.");
        else
            Warning($"W5141-07: database drivers are NOT available.");

        return available;
    }

    static Lazy<DriverCandidate[]> _driversdetected = new Lazy<DriverCandidate[]>(() => ValidateDrivers().ToArray());

    static IDbConnection CreateConnection(Type ctype, string cs)
    {
        var connection = (IDbConnection)Activator.CreateInstance(ctype);
        connection.ConnectionString = cs;
        // The connection is opened before it is returned, so callers get a live connection and
        // must dispose it.
        connection.Open();

        return connection;
    }

    static void Trace(string message) => Trace(true, LogSeverity.Information, message);

    static void Warning(string message, params object[] data) => Trace(true, LogSeverity.Warning, message, data);

    static void Trace(bool condition, LogSeverity severity, string message, params object[] data)
    {
        // Trace(string) and Warning always pass true here, so only the Verbose-gated call can
        // suppress output.
        if (condition)
            Log.CreateDebug().WithHeader(message).WithData(data).Submit();
    }
}
