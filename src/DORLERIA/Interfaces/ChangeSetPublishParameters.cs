/*
 * Parameter types for IChangeSetStore.Publish: an abstract base with a protected constructor, a
 * default variant carrying nothing, and a snapshot variant carrying a label.
 */
using DORLERIA.Changes;

namespace DORLERIA.Interfaces
{
    public abstract class ChangeSetPublishParameters
    {
        protected ChangeSetPublishParameters()
        {
        }
    }

    public class ChangeSetDefaultPublishParameters : ChangeSetPublishParameters
    {
        public ChangeSetDefaultPublishParameters()
        {
        }
    }

    public class ChangeSetSnapshotParameters : ChangeSetPublishParameters
    {
        public string Label;
        public ChangeSetSnapshotParameters()
        {
        }
    }
}
