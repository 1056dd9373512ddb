/*
 * Concrete HTTP server derived from HttpServer0Z that drives its lifecycle and configuration by
 * queueing events. Start and handler-mapping reads block until their event is processed and
 * validated, while Stop, Dispose and context unregistration only queue. The wrapper factory is
 * created lazily on first use, and a subclass can replace it by overriding CreateWrapperFactory.
 */
using System;
using System.Collections.Generic;
using Common;
using Communication.Interfaces;
using Communication.Exceptions;
using Communication.Interfaces.HTTP;
using Communication.Server.HTTP.Abstract;
using Communication.Server.HTTP.Implementation.Server;

namespace Communication.Server.HTTP
{
    [ObjectFactory(-1)]
    public class HttpServer : HttpServer0Z, IHttpServer
    {
        private Lazy<IHttpHandlerWrapperFactory> _factory;
        private TimerScheduler _timers;
        private System.Security.Authentication.SslProtocols _protocols;
        public override IHttpHandlerWrapperFactory WrapperFactory { get { return _factory.Value; } }
        /// <summary>
        /// Each read queues a GetHandlerMappingsEvent and blocks until its results are available.
        /// </summary>
        public IEnumerable<HttpHandlerMapping> HandlerMappings { get { return this.QueueEvent(new HttpServer00Abstract.GetHandlerMappingsEvent()).WaitAndValidate().Results; } }
        public object SessionManager { get; set; }
        public bool DisablePerClientThrottle { get; set; }
        public bool EnableReceiveTimeout { get; set; }
        public bool EnableSendTimeout { get; set; }
        public bool EnableExecuteTimeout { get; set; }
        public bool EnableProxyHeaders { get; set; }
        public string Label { get; set; }
        public sealed override HttpServer Server { get { return this; } }
        public sealed override TimerScheduler Timers { get { return _timers; } }
        public sealed override System.Security.Authentication.SslProtocols Protocols { get { return _protocols; } }

        public HttpServer()
        {
            _timers = new TimerScheduler();
            // Default protocol set exposed through Protocols, combining the Tls, Tls12 and Tls13
            // flags.
            _protocols = System.Security.Authentication.SslProtocols.Tls | System.Security.Authentication.SslProtocols.Tls12 | System.Security.Authentication.SslProtocols.Tls13;
            _factory = new Lazy<IHttpHandlerWrapperFactory>(CreateWrapperFactory);
            // Per-client throttling starts disabled and receive timeouts start enabled; the send,
            // execute and proxy-header flags keep their default of false.
            this.DisablePerClientThrottle = true;
            this.EnableReceiveTimeout = true;
        }

        protected virtual IHttpHandlerWrapperFactory CreateWrapperFactory()
        {
            IHttpHandlerWrapperFactory factory = new HttpHandlerWrapperFactory();
            return factory;
        }

        public sealed override void Start()
        {
            this.QueueEvent(new HttpServer00Abstract.StartEvent()).WaitAndValidate();
        }

        public sealed override void Stop()
        {
            // Unlike Start, the stop event is not awaited, so Stop can return before the server
            // has stopped.
            this.QueueEvent(new HttpServer00Abstract.StopEvent());
        }

        public void AddHandlerMapping(string path, object routehandler)
        {
            HttpServer00Abstract.AddHandlerMappingEvent e = new HttpServer00Abstract.AddHandlerMappingEvent(path, routehandler);
            // While IsProcessing is true, the mapping is applied directly instead of being queued
            // and awaited.
            if (this.IsProcessing)
                this.ProcessAddHandlerMapping(e);
            else
                this.QueueEvent(e).WaitAndValidate();
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Stop and the dispose event are queued in that order, neither is awaited, and the
            // disposing flag is not consulted.
            this.Stop();
            this.QueueEvent(new HttpServer00Abstract.DisposeEvent());
        }

        internal void UnRegister(HttpContextLocal context)
        {
            this.QueueEvent(new HttpServer00Abstract.UnRegisterContextEvent(context));
        }

        internal void QueueExecute(HttpContextLocal context)
        {
            // Execution is triggered on the context directly rather than through the event queue.
            context.TriggerExecute();
        }
    }
}
