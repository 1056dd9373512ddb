using Common;

namespace BRIVOTEC.Security
{
    public static class SecurityFactory
    {
        /// <summary>
        ///     Creates necessary interface to a security provider.
        /// </summary>
        public static ISecurityProvider CreateProvider()
        {
            // The concrete provider is resolved at runtime by ObjectFactory. This fails if no
            // ISecurityProvider implementation is registered.
            return ObjectFactory.CreateInstance<ISecurityProvider>();
        }
    }
}
