/*
 * A disposable IExecutionTarget with a settable IPEndPoint and a Connect method.
 */
using System;
using System.Net;

namespace QUASADEX.Interfaces.Factory
{
    [Common.ObjectFactoryAttribute]
    public interface ITcpExecutionTarget : IExecutionTarget, IDisposable
    {
        IPEndPoint EndPoint { get; set; }

        void Connect();
    }
}
