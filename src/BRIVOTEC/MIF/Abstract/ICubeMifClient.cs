using BRIVOTEC.Network;
using System;
using System.Threading.Tasks;

namespace BRIVOTEC.MIF.Abstract
{
    /// <summary>
    /// Descritor do cliente CUBE/MI
    /// </summary>
    public interface ICubeMifClient : INetworkNode, IDisposable
    {
        /// <summary>
        /// Inicializador do cliente CUBE/MI
        /// </summary>
        /// <returns>Tarefa da inicialização</returns>
        Task Start();        
    }

    /// <summary>
    /// Interface que define o contexto da MIF
    /// </summary>
    public interface IMIFQueryContext
    {
        /// <summary>
        /// Network adapter used by this query context.
        /// </summary>
        INetworkAdapter Adapter { get; }
    }
}
