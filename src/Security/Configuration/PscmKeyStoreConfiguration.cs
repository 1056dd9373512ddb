using System;
using System.Reflection;
using Security.Interfaces.KeyStores;

namespace Security.Configuration
{
    /// <summary>
    /// Base of the key stores kept by the PSCM library, which the program reaches through its
    /// adapter assembly <c>pscm.adapter</c>.
    /// </summary>
    public abstract class PscmKeyStoreConfiguration : KeyStoreConfiguration
    {
        /// <summary>
        /// True when the PSCM adapter assembly can be loaded.
        /// </summary>
        public static bool ValidateInstallation()
        {
            try
            {
                return Assembly.Load("pscm.adapter") != null;
            }
            catch (Exception ex) when (ex is System.IO.FileNotFoundException || ex is System.IO.FileLoadException || ex is BadImageFormatException)
            {
                return false;
            }
        }
    }
}
