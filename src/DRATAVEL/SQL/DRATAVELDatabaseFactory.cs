using System;
using System.Data;
using System.Data.Common;

using Common;
using Common.Data;

using DRATAVEL.Exceptions;

namespace DRATAVEL.SQL
{
  /// <summary>
  /// Represents a database (connection) factory using a DRATAVEL schema.
  /// </summary>
  public class DRATAVELDatabaseFactory : IDbConnectionFactory
  {
    private readonly Lazy<DatabaseBinding> _binding;
    private readonly Lazy<bool> _schemainstalled;

    /// <summary>
    /// Gets the database binding validated at instance creation.
    /// </summary>
    public DatabaseBinding Binding => _binding.Value;

    /// <summary>
    /// Gets the effective connection string.
    /// </summary>
    public string ConnectionString { get; }

    /// <summary>
    /// Gets a value indicating whether the expected database schema 
    /// was installed. Will validate schema and throw exceptions.
    /// </summary>
    public bool WasSchemaInstalled => _schemainstalled.Value;

    /// <summary>
    /// Initializes a new <see cref="DRATAVELDatabaseFactory"/> instance.
    /// </summary>
    /// <param name="cs">The effective connection string.</param>
    public DRATAVELDatabaseFactory(string cs)
    {
      ConnectionString = cs;
      // Both values are lazy, so the constructor never touches the database; a bad connection
      // string or schema surfaces on first use of Binding, WasSchemaInstalled or GetConnection.
      _binding = new Lazy<DatabaseBinding>(ValidateBinding);
      // Lazy<T> with the default thread-safe mode caches an exception thrown by the factory, so
      // after one failed schema validation every later access rethrows the same error without
      // retrying.
      _schemainstalled = new Lazy<bool>(ValidateSchemaInstallation);
    }

    /// <summary>
    /// Will validate the effective connection binding.
    /// </summary>
    /// <returns>Returns the binding.</returns>
    private DatabaseBinding ValidateBinding()
    {
      return DbConnectionFactory.GetBinding(ConnectionString);
    }

    /// <summary>
    /// Will validate the installation of the expected schema.
    /// </summary>
    /// <returns>Returns true.</returns>
    /// <exception cref="CubeConfigurationException">
    /// Will be thrown upon schema validation failure.
    /// </exception>

    private bool ValidateSchemaInstallation()
    {
      try
      {
        // Reading Binding here forces the binding validation first, so a binding failure is also
        // caught below and reported as a configuration error.
        ISqlSchemaHost schemahost = DbConnectionFactory.GetSchemaHost(Binding);
        new SqlSchemaInstaller(schemahost).Install(new DRATAVELDatabaseSchema());
      }
      catch (Exception error)
      {
        // The password is masked before logging so the connection string can be written to the
        // error log.
        string loggableconnectionstring = GetLoggableConnectionString();
        Log.CreateError()
          .WithHeader("E4365-09: CUBE database configuration error:\n" + error.ToSummaryString())
          .WithData(loggableconnectionstring)
          .WithFormattedData(new { ConnectionString = loggableconnectionstring })
          .WithExceptionData(error)
          .Submit();

        // The original exception is kept as the inner exception; callers see only the
        // configuration error code.
        throw new CubeConfigurationException("E4365-09: CUBE database configuration error.", error);
      }
      // This method never returns false; a failure always throws instead.
      return true;
    }

    /// <summary>
    /// Gets the connection string with any password hidden.
    /// </summary>
    /// <returns>Returns a connection string safe for logging.</returns>
    private string GetLoggableConnectionString()
    {
      try
      {
        DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
        // Both spellings are checked because connection strings accept either key for the
        // password.
        foreach (string key in new[] { "Password", "Pwd" })
        {
          if (builder.ContainsKey(key))
          {
            builder[key] = "*****";
          }
        }
        return builder.ConnectionString;
      }
      catch (ArgumentException)
      {
        // An ArgumentException from the builder means the string could not be parsed, so nothing
        // of it is logged at all.
        return "(unparsable connection string)";
      }
    }

    /// <summary>
    /// Gets a database connection.
    /// </summary>
    /// <returns>Gets a connection per binding factory.</returns>
    /// <remarks>
    /// The first call of this method will validate the binding and 
    /// the schema installation. Any configuration issues will be exposed
    /// in that odder.
    /// </remarks>
    public IDbConnection GetConnection()
    {
      // The false branch is unreachable because schema validation either returns true or throws;
      // the first call validates binding and schema in that order.
      return WasSchemaInstalled
        ? Binding.Factory()
        : throw new NotSupportedException("E4361-21: schema was not installed.");
    }
  }
}
