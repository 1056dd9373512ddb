namespace BRIVOTEC.Security.Data
{
    /// <summary>
    /// Provides a structure for key loading.
    /// </summary>
    public class CubeCredentialParameters
    {
        /// <summary>
        /// Provides the user name of the key.
        /// </summary>
        public string UserName;
        /// <summary>
        /// provides the organization unit of the key.
        /// </summary>
        public string OrganizationUnit;
    }
}
