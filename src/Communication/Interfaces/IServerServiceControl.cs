/*
 * Two calls for starting and stopping a server service.
 */
namespace Communication.Interfaces
{
    public interface IServerServiceControl
    {
        void Start();

        void Stop();
    }
}
