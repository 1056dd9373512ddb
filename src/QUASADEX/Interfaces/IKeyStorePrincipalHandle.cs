namespace QUASADEX.Interfaces
{
    /// <summary>
    /// A principal handle whose keys are held in a key store.
    /// </summary>
    public interface IKeyStorePrincipalHandle
    {
    }
}
