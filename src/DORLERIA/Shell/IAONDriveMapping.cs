using System.Threading.Tasks;

namespace DORLERIA.Shell
{
    /// <summary>
    /// Drive mappings represent in-process network shares that can be mounted.
    /// </summary>
    public interface IAONDriveMapping
    {
        Task Start();

        Task Stop();
    }
}
