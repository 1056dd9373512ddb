/*
 * Contract pairing a client status event with a Dispatch method taking its arguments.
 */
namespace DORLERIA.Collections.Abstract
{
    public interface ICollectionManagerClients
    {
        event ClientStatusEventHandler ClientStatusReported;

        void Dispatch(ClientStatusEventArgs args);
    }
}
