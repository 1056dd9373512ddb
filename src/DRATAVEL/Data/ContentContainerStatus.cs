namespace DRATAVEL.Data
{
    /// <summary>
    /// A container that holds contents.
    /// </summary>
    public class ContentContainerStatus
    {
        public int ContainerID;

        public string ContainerURI;

        public int Kind;
    }
}
