/*
 * Asynchronous mount table contract: read rows with an optional query, register or delete entries,
 * report outcomes, and save.
 */
using System.Threading.Tasks;

using DORLERIA.Collections.Data;

namespace DORLERIA.Interfaces
	{
	public interface IMountManager
		{

		Task<MountTableRecord[]> ReadMountRecords(MountTableQuery query = null);

		Task Register(MountTableRecord record);

		Task Delete(string collectionuri);

		Task Report(ICollectionHost entry);
		Task Report(MountTableResult[] results);

		Task Save();

		}
	}
