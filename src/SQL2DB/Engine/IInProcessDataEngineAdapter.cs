using Security.P4363;

using SQL2DB.BlockDevices;
using SQL2DB.Client;

namespace SQL2DB.Engine;

/// <summary>
/// A data engine that runs in this process, set up from the connection parameters before it is
/// opened.
/// </summary>
public interface IInProcessDataEngineAdapter : IDataEngineAdapter
{
	string FilesDirectory { get; set; }

	string BlockDeviceDriver { get; set; }

	string CatalogName { get; set; }

	string SchemaDLL { get; set; }

	ProtectionParameters Protection { get; set; }
}
