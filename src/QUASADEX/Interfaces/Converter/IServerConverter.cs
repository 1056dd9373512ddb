/*
 * Declares converting arguments into a server handler map, a server handle and a
 * ServerSessionStatus; the last needs no IExecutionContext.
 */
using System;

using Common;

using Communication.Interfaces;

using QUASADEX.Commands;
using QUASADEX.Commands.Namespace;
using QUASADEX.Commands.Server.Results;

using DORLERIA;

namespace QUASADEX.Interfaces.Converter
{
    [Common.ObjectFactoryAttribute]
    public interface IServerConverter
    {
        IServerHandlerMap ConvertToHandlerMap(IExecutionContext ec, object argument);

        IServerHandle ConvertToServerHandle(IExecutionContext ec, object argument);

        ServerSessionStatus ConvertToSessionStatus(object argument);
    }
}
