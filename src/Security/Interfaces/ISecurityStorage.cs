namespace Security.Interfaces
{
    /// <summary>
    /// Interface for a persistant storage where catalog instances are created from.
    /// </summary>
    public interface ISecurityStorage
    {
        /// <summary>
        /// Opens a catalog from a suitable datasource type.
        /// </summary>
        /// <param name="datasource"></param>
        /// <returns></returns>
        ICatalog OpenCatalog(object datasource);
    } // ISecurityStorage
}
