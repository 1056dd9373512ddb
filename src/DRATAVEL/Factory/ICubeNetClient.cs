namespace DRATAVEL.Factory
{
    /// <summary>
    /// Marks the repository client that DRATAVELFactory uses for crrp endpoints.
    /// </summary>
    public interface ICubeNetClient : ICUBE4365Client
    {
    }
}
