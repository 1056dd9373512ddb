using BRIVOTEC.MIF.Data;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical.Data;
using Common;
using Common.Stateful;
using MIF;
using MIF.Data;
using MIF.Extensions;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace BRIVOTEC.MIF.Client
{
    /// <summary>
    /// Define as fontes
    /// </summary>
    internal class SourceEntry : StatefulObject
    {
        #region "Fields"
        /// <summary>
        /// Fila de inicializações que estão aguardando a finalização da inicialização
        /// </summary>
        private readonly Common.WaitableEventQueue<StartEvent> _startwaiters;

        /// <summary>
        /// Descritor da fonte de dados
        /// </summary>
        private Lazy<CubeMifSourceMI> _sourcemi;
        #endregion

        #region "Properties"
        /// <summary>
        /// Endereço de serviço da fonte
        /// </summary>
        public NetworkAddress ServiceAddress => SEP.ServiceAddress;

        /// <summary>
        /// Indica se a fonte está disponível
        /// </summary>
        public bool IsAvailable => true;

        /// <summary>
        /// Nome da máquina
        /// </summary>
        public string HostName => SourceMI.HostName;

        /// <summary>
        /// Chave
        /// </summary>
        public string Key { get; }

        /// <summary>
        /// Cliente pai
        /// </summary>
        public CubeMifClient Parent { get; }

        /// <summary>
        /// Descritor de endpoint
        /// </summary>
        public ServiceEndpointDescriptor SEP { get; private set; }

        /// <summary>
        /// Resultado do status atual do CUBE/MI
        /// </summary>
        public MIResult StatusResult { get; private set; }

        /// <summary>
        /// Descritor de fonte de dados
        /// </summary>
        public CubeMifSourceMI SourceMI => _sourcemi.Value;
        #endregion


        #region "Constructors"
        /// <summary>
        /// Construtor padrão
        /// </summary>
        /// <param name="parent">Cliente pai</param>
        /// <param name="argument">Descritor do CUBE/MI</param>
        public SourceEntry(CubeMifClient parent, ServiceEndpointDescriptor argument)
        {
            // SEP must be assigned before Key, because ServiceAddress reads through SEP and Key is
            // fixed from it once; a later Update never changes Key.
            SEP = argument;
            Key = ServiceAddress.ToString();
            Parent = parent;

            // The waiter queue is created before the handlers are registered, so a StartEvent
            // handled by ProcessStart always finds it.
            _startwaiters = new Common.WaitableEventQueue<StartEvent>();
            // Builds the first lazy descriptor while StatusResult is still null, so SourceMI is
            // usable before any status arrives and reports only the service address.
            InvalidateSource();

            AddHandler<StartEvent>(ProcessStart);
            AddHandler<ConnectStatusEvent>(ProcessConnectStatus);
        }
        #endregion

        #region "Methods"
        /// <summary>
        /// Herança de override de ToString
        /// </summary>
        /// <returns>Informações formatadas da fonte</returns>
        public override string ToString() => base.ToString() + "(" + ServiceAddress?.ToString() + ")";  

        /// <summary>
        /// Atualizador do descritor da fonte (Lazy)
        /// </summary>
        private void InvalidateSource()
        {
            // Replacing the Lazy discards any cached descriptor; the next SourceMI read rebuilds
            // it from the current StatusResult and ServiceAddress.
            _sourcemi = new Lazy<CubeMifSourceMI>(ValidateSource);
        }

        /// <summary>
        /// Verificador do descritor da fonte (Lazy)
        /// </summary>
        /// <returns>Descritor da fonte</returns>
        private CubeMifSourceMI ValidateSource()
        {
            var result = new CubeMifSourceMI();

            result.ServiceAddress = ServiceAddress.ToString();

            // A null StatusResult, null records or an empty record list all leave the descriptor
            // unconnected, with HostName, domain and OS version unset.
            var node = StatusResult?.ExtractRecords<MIEnumerator>()?.FirstOrDefault();
            if (node != null)
            {
                result.IsConnected = true;
                result.ManagementDomainID = node.ManagementDomainID;
                result.HostName = node.HostName;
                result.OSVersion = node.OSVersion;
            }
            return result;
        }

        /// <summary>
        /// Inicializador da fonte
        /// </summary>
        /// <returns>Tarefa da inicialização</returns>
        public Task Start()
        {
            // Only the first call from Initial queues a StartEvent; in any other state the
            // returned task is already complete and does nothing.
            if (State is Initial)
            {
                // The returned task belongs to the queued StartEvent and finishes only when that
                // event is completed.
                return QueueEvent(new StartEvent()).Task;
            }
            else
            {
                return Task.FromResult(0);
            }
        }

        /// <summary>
        /// Atualiza o descritor da fonte
        /// </summary>
        /// <param name="argument">Descritor serviço da fonte</param>
        public void Update(ServiceEndpointDescriptor argument)
        {
            SEP = argument;
        }

        /// <summary>
        /// Herança de override processar a entrada nos estados
        /// </summary>
        /// <param name="snew">Novo estado</param>
        protected override void OnEnterState(StateBase snew)
        {
            base.OnEnterState(snew);
            // The initial query runs on a pool thread so entering Connecting does not wait on the
            // network.
            if (snew is Connecting)
            {
                Task.Factory.StartNew(SendInitialRequest);
            }
            else if (snew is Ready)
            {
                // Entering Ready and leaving Ready are paired, so the parent sees exactly one
                // enable for each disable.
                Parent.EnableSource(this, true);
            }
        }

        /// <summary>
        /// Herança de override processar a saída dos estados
        /// </summary>
        /// <param name="sold">Estado anterior</param>
        protected override void OnExitState(StateBase sold)
        {
            base.OnExitState(sold);
            if (sold is Ready)
            {
                Parent.EnableSource(this, false);
            }
            else if (sold is Connecting)
            {
                _startwaiters.Complete(null);
            }
        }

        /// <summary>
        /// Processador da inicialização
        /// </summary>
        /// <param name="e">Evento de inicialização</param>
        private void ProcessStart(StartEvent e)
        {
            var enqueued = false;

            // Checked again here because several StartEvents may be queued before the first one is
            // handled; only the first moves the entry out of Initial.
            if (State is Initial)
            {
                SetState(new Connecting());
            }
            if (State is Connecting)
            {
                // While connecting, the event is held in the waiter queue instead of finishing at
                // once; if Enqueue returns false it is completed immediately below.
                enqueued = _startwaiters.Enqueue(e);
            }
            if (!enqueued)
            {
                e.Complete(null);
            }
        }

        /// <summary>
        /// Processador do status da conexão
        /// </summary>
        /// <param name="e">Evento de status da conexão</param>
        private void ProcessConnectStatus(ConnectStatusEvent e)
        {
            // A status that arrives outside Connecting is reported and dropped, so a late reply
            // cannot change a Ready or Failed entry.
            if (State is Connecting)
            {
                if (e.Error == null)
                {
                    // The status is captured before entering Ready, so handlers run on entering
                    // Ready already see the new descriptor.
                    CaptureStatus(e.Result);
                    SetState(new Ready());
                }
                else
                {
                    SetState(new Failed(e.Error));
                }
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }

        /// <summary>
        /// Inicializador da requisição
        /// </summary>
        private async void SendInitialRequest()
        {
            var result = default(MIResult);
            var error = default(Exception);

            try
            {
                // async void: any failure must be caught here, since no caller observes this
                // method.
                result = await Parent.QuerySource(this, new MIQuery());
            }
            catch (Exception ex)
            {
                Warning($"W5180-02: initial request failed: {ex.Message}", ex);
                error = ex;
            }
            // The outcome goes back through the event queue rather than setting state from this
            // pool thread; exactly one of result or error is set.
            QueueEvent(new ConnectStatusEvent(result, error)); // Adicionando em uma fila de eventos o resultado de status
        }

        /// <summary>
        /// Captura de status
        /// </summary>
        /// <param name="result">Result da consulta</param>
        private void CaptureStatus(MIResult result)
        {
            StatusResult = result;
            // Invalidated after StatusResult changes so SourceMI reflects the new status.
            InvalidateSource();

            Trace($"M5180-05: CUBE/MI capture source status:", result.ToDebugString());
        }

        #region "Classes"


        /// <summary>
        /// Estado de inicialização da conexão com a fonte
        /// </summary>
        private class Connecting : StateBase 
        {
            /// <summary>
            /// Construtor padrão
            /// </summary>
            public Connecting() : base() { }
        }

        /// <summary>
        /// Estado de pronto
        /// </summary>
        private class Ready : StateBase
        {
            /// <summary>
            /// Construtor padrão
            /// </summary>
            public Ready() : base() { }
        }

        /// <summary>
        /// Tratamento de falha no estado
        /// </summary>
        private class Failed : StateBase
        {
            /// <summary>
            /// Propriedade para descrição da exceção
            /// </summary>
            public Exception Error { get; }

            /// <summary>
            /// Construtor da falha
            /// </summary>
            /// <param name="error">Descritor da exceção</param>
            public Failed(Exception error) : base()
            {
                Error = error;
            }
        }

        /// <summary>
        /// Classe para propriedades da inicialização
        /// </summary>
        private class StartEvent : WaitableEventTaskBase<int> 
        {
            /// <summary>
            /// Construtor padrão
            /// </summary>
            public StartEvent() : base()
            { }
        }

        /// <summary>
        /// Classe para propriedades do status da conexão
        /// </summary>
        private class ConnectStatusEvent : EventBase
        {
            /// <summary>
            /// Resultado da consulta
            /// </summary>
            public MIResult Result { get; }

            /// <summary>
            /// Propriedade para propriedades de descrição da exceção
            /// </summary>
            public Exception Error { get; }

            /// <summary>
            /// Construtor padrão
            /// </summary>
            /// <param name="result">Resultado da consulta</param>
            /// <param name="error">Descritor da exceção</param>
            public ConnectStatusEvent(MIResult result, Exception error) : base()
            {
                Result = result;
                Error = error;
            }
        }
        #endregion
        #endregion
    }
}
