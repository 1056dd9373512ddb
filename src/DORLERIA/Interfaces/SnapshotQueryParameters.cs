/*
 * Parameter type for IChangeSetStore.QuerySnapshots; it holds no data.
 */
namespace DORLERIA.Interfaces
{
    public class SnapshotQueryParameters
    {
        public SnapshotQueryParameters()
        {
        }
    }
}
