/*
 * Declares running an install from a string argument, returning an object result.
 */
namespace QUASADEX.Interfaces.Factory
{
    public interface IDatabaseProductInstaller
    {
        object ExecuteInstall(string argument);
    }
}
