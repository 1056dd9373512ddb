namespace DRATAVEL.Data
{
    /// <summary>
    /// Status record of a consensus node.
    /// </summary>
    public class NodeStatus
    {
        public string KeyIdentifier;

        public byte[] LNA;

        public bool IsConsensusNode;

        public int NumberOfNodes;

        public int NumberOfKeys;
    }
}
