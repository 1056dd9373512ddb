/*
 * Checks an installation, reporting success as a bool and details through a status out parameter.
 */
using Security.Interfaces;
using Security.Interfaces.KeyStores;

namespace Security.Interfaces
{
    public interface IImplementationInstaller
    {
        bool TryValidateInstallation(out KeyStoreImplementationStatus status);
    } // IImplementationInstaller
} // Security.Interfaces
