/*
 * Carries a label for snapshot creation and no other data.
 */
using DORLERIA.Changes;

namespace DORLERIA.Interfaces
{
    public class SnapshotCreateParameters
    {
        public string Label;
        public SnapshotCreateParameters()
        {
        }
    }
}
