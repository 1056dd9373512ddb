/*
 * Command type with no fields for getting the notification manager.
 */
using DORLERIA;
using QUASADEX.RuntimeTypes;
using Common;

namespace QUASADEX.Commands.Session
{
    public class SessionNotifyManagerGetCommand
    {
    }
}
