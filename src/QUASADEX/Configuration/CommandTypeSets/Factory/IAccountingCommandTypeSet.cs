namespace QUASADEX.Configuration.CommandTypeSets.Factory
{
    /// <summary>
    /// The command type set of the accounting commands, as the object factory hands it out.
    /// </summary>
    public interface IAccountingCommandTypeSet
    {
    }
}
