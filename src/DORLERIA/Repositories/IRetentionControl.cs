/*
 * For a storage group, reads the retention policy and stream information, and releases the given
 * keys from retention.
 */
namespace DORLERIA.Repositories {
    using DORLERIA.Repositories.Data;

	using System.Collections.Generic;
	using System.Threading.Tasks;

    public interface IRetentionControl {
        Task<RetentionPolicyInfo> GetPolicyInfo(string storagegroup);

        Task<RetentionStreamCollection> GetStreamInfos(string storagegroup);

        Task Unretain(string storagegroup, IEnumerable<byte[]> keys);
    }
}
