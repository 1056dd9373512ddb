/*
 * Three boolean options for a replication bind, each false unless set.
 */
namespace DORLERIA.Replication.Data
{
    public class ReplicationBindParameters
    {
        public bool AllowCreate;
        public bool RefreshBinding;
        public bool UnBind; // v1.0.4970-42 replication UNBIND
    }
}
