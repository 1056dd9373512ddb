/*
 * Keeps a registry of database providers with case-insensitive names and turns connection strings
 * into bindings against it. GetBinding parses the string as name=value pairs, takes out the
 * Provider entry and looks up its registered descriptor. The other methods build on that binding
 * to open a connection, wrap it in a DbCommandContext or create a schema host. Every access to the
 * registry locks the dictionary itself.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Common.Data;

public static class DbConnectionFactory
{
    public static string[] Providers { get { lock (_providers) return _providers.Keys.ToArray(); } }

    public static DatabaseBinding GetBinding(string connectionstring)
    {
        var result = new DatabaseBinding();

        var parser = new NameValueParser('=', ';');
        var parameters = parser.Parse(connectionstring);

        // preprocessing
        string hostname_provider = parameters["Provider"] ?? "MSSQL";
        parameters.Remove("Provider");
        connectionstring = parameters.ToAttributeList(";");

        // make connection factory
        lock (_providers)
            if (_providers.TryGetValue(hostname_provider, out var description)) {
                // The lambda captures the descriptor and the reduced string, so each call of
                // Factory runs the registered provider factory with that string.
                result.Factory = () => description.Factory(connectionstring);
                result.ConnectionClassType = description.ConnectionType;
                result.SchemaHostType = description.SchemaHostType;
                result.Provider = hostname_provider;
            }
            else
                throw new NotSupportedException($"E4820-12: database provider {hostname_provider.CQuote()} was not supported.");

        result.ConnectionString = connectionstring;

        return result;
    }

    public static DbCommandContext Open(string connectionstring)
    {
        var binding = GetBinding(connectionstring);
        // The context created here owns both its command and this connection, so disposing it
        // closes the connection.
        var connection = binding.Factory();

        // will be disposed later
        return new DbCommandContext(connection);
    }

    public static DbCommandContext OpenContext(this DatabaseBinding binding)
    {
        var connection = binding.Factory();

        // will be disposed later
        return new DbCommandContext(connection);
    }

    public static Func<IDbConnection> GetConnectionFactory(string connectionstring)
    {
        if (string.IsNullOrWhiteSpace(connectionstring))
            throw new ArgumentException("E4887-26: connection string required.");

        var binding = GetBinding(connectionstring);

        return binding.Factory;
    }

    public static ISqlSchemaHost GetSchemaHost(this DatabaseBinding binding)
    {
        if (null == binding.SchemaHostType)
            throw new NotSupportedException($"E5013-06: database schema host for provider {binding.Provider.Quote()} unavailable.");

        // The schema host type needs a public constructor that takes the connection string.
        var instance = (ISqlSchemaHost)Activator.CreateInstance(binding.SchemaHostType, binding.ConnectionString);

        return instance;
    }

    public static void RegisterProvider(string provider, Type connectiontype, Type schemahosttype, Func<string, IDbConnection> connectionfactory)
    {
        var description = new ProviderDescriptor { ConnectionType = connectiontype, SchemaHostType = schemahosttype, Factory = connectionfactory };

        lock (_providers) {
            // Registering the same name again replaces the earlier descriptor.
            _providers[provider] = description;

            if (ClassTrace.IsTraceEnabled(typeof(DbConnectionFactory)))
                Log.Create(LogSeverity.Trace).WithHeader($"U4826-02: database provider {provider} registered:").WithFormattedData(description).Submit();
        }
    }

    public static void ClearRegisteredProviders()
    {
        lock (_providers)
            _providers.Clear();
    }

    // class internal
    class ProviderDescriptor
    {
        internal Type ConnectionType, SchemaHostType;
        internal Func<string, IDbConnection> Factory;
    }

    // database provider registry
    static readonly Dictionary<string, ProviderDescriptor> _providers = new (StringComparer.InvariantCultureIgnoreCase);
}
