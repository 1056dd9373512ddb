namespace DRATAVEL.Factory
{
    /// <summary>
    /// Marks the repository client that DRATAVELFactory uses for http and https endpoints.
    /// </summary>
    public interface ICubeHttpClient : ICUBE4365Client
    {
    }
}
