namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// Controls the domain acquisition commands of an execution target.
    /// </summary>
    public interface IDomainAcquisitionController
    {
    }
}
