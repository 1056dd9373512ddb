/*
 * Read-only view of a hosted collection, passed to IMountManager.Report.
 */
namespace DORLERIA.Interfaces
	{
	public interface ICollectionHost
		{
		string CollectionURI { get; }
		string FileName { get; }
		bool IsReady { get; }
		bool IsWritable { get; }

		}
	}
