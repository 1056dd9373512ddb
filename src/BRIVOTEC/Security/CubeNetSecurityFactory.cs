namespace BRIVOTEC.Security
{
    using Implementation;
    /// <summary>
    /// produces security facilities.
    /// </summary>
    public static class CubeNetSecurityFactory
    {
        /// <summary>
        /// create a security provider.
        /// </summary>
        /// <returns></returns>
        public static ISecurityProvider CreateProvider()
        {
            // Each call returns a new provider instance.
            return new X4036SecurityProvider();
        }
    }
}
