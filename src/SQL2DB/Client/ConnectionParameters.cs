/*
 * Plain settings record filled from a parsed connection string and read by the connection pool to
 * build and key engine adapters.
 */
namespace SQL2DB.Client
{
	public class ConnectionParameters
	{
		public string Server;
		public string DirectoryPath;
		public string InitialCatalog;
		public string BlockDeviceDriver;
		public string SecurityMethod;
		public string SecurityKeyIdentifier;
		public string SchemaDLL;
		public string EngineSelection;
		public string CreateIf;
	}
}
