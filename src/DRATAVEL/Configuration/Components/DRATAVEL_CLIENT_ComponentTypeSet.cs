/*
 * Holds a private static array of component types for the client, containing one HTTP client type.
 */
using System;

namespace DRATAVEL.Configuration.Components
{
    public class DRATAVEL_CLIENT_ComponentTypeSet
    {
        #region Component types

        private static readonly Type[] _types = new Type[]
        {
                typeof(DRATAVEL.Network.CubeHttpClient)
        };

        #endregion
    }
}
