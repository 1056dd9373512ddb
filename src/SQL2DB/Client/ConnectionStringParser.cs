/*
 * Turns a semicolon-separated key=value connection string into ConnectionParameters and gets a
 * pooled adapter for them. OpenConnection wraps that adapter in a VdbConnection and opens it. Key
 * names match without regard to case.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Common;

using Security.P4363;

using SQL2DB.BlockDevices;
using SQL2DB.Engine;

namespace SQL2DB.Client
{
	public class ConnectionStringParser
	{
		public const string BlockDeviceDriverParameterName = "BlockDeviceDriver";
		public const string DataSourceParameterName = "Data Source";
		public const string InitialCatalogParameterName = "Initial Catalog";
		public const string ServerParameterName = "Server";
		public const string SecurityParameterName = "Security";
		public const string KeyIdentifierParameterName = "KeyID";

		private Dictionary<string, string> ParseDictionary(string cs)
		{
			var list = cs.Split(new[] { ';' });
			var dictionary = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

			foreach (string item in list)
			{
				// Only the first two pieces count, so "A=b=c" stores A as "b". Items without '='
				// are skipped, and a repeated key keeps its last value.
				var pair = item.Split(new[] { '=' }).Select(p => p.Trim()).ToArray();
				if (2 <= pair.Length)
				{
					dictionary[pair[0]] = pair[1];
				}
			}

			return dictionary;
		}

		private ConnectionParameters ParseParameters(string cs)
		{
			var argument = new ConnectionParameters();

			// populate dictionary and parse arguments
			var dictionary = ParseDictionary(cs);

			// Any Server key rejects the string, even one with an empty value.
			if (true == dictionary.TryGetValue(ServerParameterName, out argument.Server))
			{
				throw new NotSupportedException("E3075-09: SQL2DB remoting is not currently supported.");
			}

			// "Data Source=" with nothing after it passes and leaves an empty path.
			if (false == dictionary.TryGetValue(DataSourceParameterName, out argument.DirectoryPath))
			{
				throw new ArgumentException("E2302-02: SQL2DB connection string element " + DataSourceParameterName.Quote(QuoteFormat.Apostrophe) + " is required.");
			}

			dictionary.TryGetValue(InitialCatalogParameterName, out argument.InitialCatalog);

			dictionary.TryGetValue(BlockDeviceDriverParameterName, out argument.BlockDeviceDriver);

			if (dictionary.TryGetValue(SecurityParameterName, out argument.SecurityMethod))
			{
			}

			dictionary.TryGetValue(KeyIdentifierParameterName, out argument.SecurityKeyIdentifier);

			dictionary.TryGetValue("Engine", out argument.EngineSelection);

			// The default keeps SchemaDLL non-null, so it is always part of the pool key.
			if (false == dictionary.TryGetValue("SchemaDLL", out argument.SchemaDLL))
			{
				argument.SchemaDLL = "default";
			}

			if (dictionary.TryGetValue("CreateIf", out var createif))
			{
			}

			return argument;
		}

		public IDataEngineAdapter ParseConnectionString(string cs)
		{
			// establish a configuration
			var parameters = ParseParameters(cs);

			// Strings that parse to the same values, such as ones that differ only in key case or
			// spacing, get the same pooled adapter.
			var engine = ConnectionPool.Instance.GetAdapter(parameters);

			return engine;
		}

		public static VdbConnection OpenConnection(string cs)
		{
			var adapter = new ConnectionStringParser().ParseConnectionString(cs);

			var connection = new VdbConnection(adapter);

			connection.Open();

			return connection;
		}

	}
}
