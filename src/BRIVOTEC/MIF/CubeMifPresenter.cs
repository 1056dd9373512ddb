/*
 * Mirrors network-management nodes from the component registry into the MIF manager, and turns a
 * named-pipe provider on and off on request. The presenter's handlers run through its base class's
 * event queue. Start moves it into Starting, which subscribes to registry changes and queues an
 * insert for every matching component already present. Inserts wrap each component and register it
 * with the manager, and removals unregister it. Disposal moves the presenter to Final, which stops
 * the pipe. Each wrapper works out its MIF source parameters lazily and forwards queries to a
 * component accessor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using BRIVOTEC;
using BRIVOTEC.Infrastructure;
using BRIVOTEC.Infrastructure.Events;
using BRIVOTEC.MIF.Abstract;
using BRIVOTEC.Network;
using LogSeverity = Common.LogSeverity;
using Common;

namespace BRIVOTEC.MIF
{
    public class CubeMifPresenter : Common.Stateful.StatefulObject, IDisposable
    {
        protected global::MIF.MIManager Manager { get { return global::MIF.MIManager.Instance; } }
        protected global::MIF.Provider.MINamedPipeProvider PipeProvider { get; private set; }
        protected BRIVOTEC.Infrastructure.ComponentRegistry Registry { get { return BRIVOTEC.Infrastructure.ComponentRegistry.Instance; } }

        /// <summary>
        /// Keyed by the component object itself, so a component queued for insert twice is
        /// registered only once, and a removal can find the wrapper that was registered.
        /// </summary>
        private readonly Dictionary<object, CubeMifSourceWrapper> _sources;

        public CubeMifPresenter()
        {
            _sources = new Dictionary<object, CubeMifSourceWrapper>();
            // Handlers are bound in the constructor so that events queued from Start, Enable,
            // Dispose or registry callbacks can be dispatched.
            AddHandler<StartEvent>(ProcessStart);
            AddHandler<ComponentEvent>(ProcessComponent);
            AddHandler<EnableEvent>(ProcessEnable);
            AddHandler<DisposeEvent>(ProcessDispose);
        }

        protected override bool ShowEvents { get { return false; } }
        protected bool ShowSources { get { return false; } }
        protected bool Verbose { get { return false; } }

        protected override void Dispose(bool disposing)
        {
            // Teardown goes through a queued event, so the move to Final and the pipe shutdown
            // happen in ProcessDispose and OnEnterState rather than here.
            QueueEvent<DisposeEvent>(new DisposeEvent());
            base.Dispose(disposing);
        }

        protected override void OnEnterState(StateBase snew)
        {
            base.OnEnterState(snew);
            // Entering Final stops the pipe whether or not Enable(false) was ever called.
            if (snew is Starting)
            {
                OnEnterStarting();
            }
            else if (snew is Final)
            {
                PipeStop();
            }
        }

        private void OnEnterStarting()
        {
            // Subscribing before enumerating means a component added in between is not lost. If it
            // is queued twice, ProcessComponent's ContainsKey check drops the second insert.
            Registry.ComponentAdded += OnComponentRegistryChange;
            Registry.ComponentRemoved += OnComponentRegistryChange;
            foreach (var component in Registry.GetComponents().Where(ShouldComponentBePresented)) QueueEvent<ComponentEvent>(new ComponentEvent(component, true));
        }

        private void OnComponentRegistryChange(object sender, ComponentRegistryEventArgs e)
        {
            // Codes other than Added and Removed are ignored. Registry events are not filtered
            // here, so ProcessComponent applies the filter.
            switch (e.Code)
            {
                case ComponentRegistryEventCode.Added:
                    this.QueueEvent<ComponentEvent>(new ComponentEvent(e.Component, true));
                    break;
                case ComponentRegistryEventCode.Removed:
                    this.QueueEvent<ComponentEvent>(new ComponentEvent(e.Component, false));
                    break;
            }
        }

        private void ProcessStart(StartEvent e)
        {
            // Start only has an effect from Initial, so calling it again later does nothing.
            if (State is Initial) SetState(new Starting());
        }

        private void ProcessComponent(ComponentEvent e)
        {
            if (e.Insert)
            {
                // Needed because registry Added events arrive for every component type, not only
                // network-management nodes.
                if (ShouldComponentBePresented(e.Component) && !_sources.ContainsKey(e.Component))
                {
                    var source = new CubeMifSourceWrapper(e.Component);
                    Trace(ShowSources, "M4111-20: CUBE/MIF insert [" + source + "] ...");
                    _sources.Add(source.Component, source);
                    // Registration reads SourceParameters, which is the first point where the
                    // wrapper's lazy parameter derivation runs.
                    Manager.Register(source, source.SourceParameters);
                }
            }
            else
            {
                // Removals for components that were never presented find no entry and are ignored.
                if (_sources.TryGetValue(e.Component, out CubeMifSourceWrapper source))
                {
                    Trace(ShowSources, "M4111-21: CUBE/MIF remove [" + source + "] ...");
                    Manager.UnRegister(source);
                    _sources.Remove(source.Component);
                }
            }
        }

        private void ProcessEnable(EnableEvent e)
        {
            // Any failure is handed to Complete so the caller blocked in Enable is released, with
            // the error attached, instead of waiting forever.
            Exception error = null;
            try
            {
                // Repeated Enable(true) or Enable(false) calls are no-ops, because the null check
                // on PipeProvider tracks whether the pipe is running.
                if (e.Enable && PipeProvider == null)
                {
                    PipeStart();
                }
                else if (!e.Enable && PipeProvider != null)
                {
                    PipeStop();
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }
            e.Complete(error);
        }

        private void PipeStart()
        {
            Trace(Verbose, "M4111-22: CUBE/MIF pipe provider starting ...");
            PipeProvider = new global::MIF.Provider.MINamedPipeProvider();
            PipeProvider.Start();
        }

        private void PipeStop()
        {
            // Does nothing when no provider exists, so a Final state reached after a disable does
            // not stop the pipe twice.
            if (PipeProvider != null)
            {
                PipeProvider?.Dispose();
                PipeProvider = null;
                Trace(Verbose, "M4111-23: CUBE/MIF pipe provider stopped.");
            }
        }

        private void ProcessDispose(DisposeEvent e)
        {
            // A second DisposeEvent does not re-enter Final.
            if (!(State is Final)) SetState(new Final());
        }

        public void Start() => QueueEvent<StartEvent>(new StartEvent());
        /// <summary>
        /// Unlike Start, this blocks the caller until the queued event has been handled.
        /// </summary>
        public void Enable(bool enable) => QueueEvent<EnableEvent>(new EnableEvent(enable)).WaitAndValidate();

        /// <summary>
        /// Only network-management nodes are presented, even though the wrapper can also derive
        /// keys for adapters and plain network nodes.
        /// </summary>
        private bool ShouldComponentBePresented(object component) => component is BRIVOTEC.Network.INetworkManagementNode;

        private class Starting : Common.Stateful.StatefulObject.StateBase
        {
            public Starting() : base() { } // Nothing to do here!
        }

        private class Running : StateBase { public Running() : base() { } }

        protected new class StartEvent : Common.Stateful.StatefulObject.EventBase
        {
            public StartEvent() : base() { } // Nothing to do here!
        }

        protected new class ComponentEvent : Common.Stateful.StatefulObject.EventBase
        {
            public object Component { get; }
            public bool Insert { get; }
            public ComponentEvent(object component, bool insert) { Component = component; Insert = insert; }
        }

        protected new class EnableEvent : Common.Stateful.StatefulObject.WaitableEventBase
        {
            public bool Enable { get; }
            public EnableEvent(bool enable) { Enable = enable; }
        }

        protected new class DisposeEvent : Common.Stateful.StatefulObject.EventBase
        {
            public DisposeEvent() { } // Nothing to do here!
        }
    }

    /// <summary>
    /// Adapts one registry component to the MIF source interface the manager registers and queries.
    /// </summary>
    internal class CubeMifSourceWrapper : global::MIF.IMISource
    {
        public object Component { get; }
        public global::MIF.Data.MISourceParameters SourceParameters { get { return _sourceparameters.Value; } }
        protected IMIComponentAccessor Accessor { get { return _accessor.Value; } }
        private readonly Lazy<IMIComponentAccessor> _accessor;
        private readonly Lazy<global::MIF.Data.MISourceParameters> _sourceparameters;

        public CubeMifSourceWrapper(object component)
        {
            this.Component = component ?? throw new ArgumentNullException(nameof(component));
            // Both values are computed on first use. The parameters are first read during
            // registration, and the accessor on the first query.
            _sourceparameters = new Lazy<global::MIF.Data.MISourceParameters>(ValidateSourceParameters);
            _accessor = new Lazy<IMIComponentAccessor>(ValidateAccessor);
        }

        public override string ToString() => GetType().Name + "(" + Component?.ToString() + ")";

        public static void Trace(bool condition, LogSeverity severity, string message, params object[] data)
        {
            if (condition) Common.Log.Create(severity).WithHeader(message).WithData(data).Submit();
        }

        global::MIF.Data.MISourceParameters ValidateSourceParameters()
        {
            // A node whose label is blank falls through to the later checks. For example, a label
            // of "  Core1 " gives the key "Core1" with the tag CUBENET.
            if (Component is INetworkManagementNode node && !string.IsNullOrWhiteSpace(node.Label))
            {
                var parameters = new global::MIF.Data.MISourceParameters().WithTag("CUBENET");
                parameters.Key = node.Label.Trim();
                return parameters;
            }
            if (Component is INetworkAdapter adapter)
            {
                // The network name wins over the local address. A network name "LAN" gives
                // "CUBENET_LAN", and if both are null the key stays null.
                var key = adapter.NetworkName ?? adapter.LocalAddress?.ToString();
                if (key != null) key = "CUBENET_" + key;
                var parameters = new global::MIF.Data.MISourceParameters().WithTag("CUBENET");
                parameters.Key = key;
                return parameters;
            }
            if (Component is INetworkNode anynode)
            {
                string key = anynode.Address?.ToString();
                // The runtime type name is used as a prefix. For example, an instance of a class
                // named Hub with an address gives "Hub_" followed by that address text.
                if (key != null) key = anynode.GetType().Name + "_" + key;
                var parameters = new global::MIF.Data.MISourceParameters().WithTag("CUBENET");
                parameters.Key = key;
                return parameters;
            }
            // Components matching none of the three interfaces yield null parameters.
            return null;
        }

        IMIComponentAccessor ValidateAccessor() => CubeMifAccessorFactory.GetAccessor(Component);

        public async Task<global::MIF.MIResult> Query(global::MIF.MIQuery query)
        {
            global::MIF.MIResult result;
            // The accessor is first touched inside this try block, so a failure in creating it is
            // also turned into a result whose Origin is this wrapper's type name, instead of an
            // exception.
            try { result = await Accessor.Query(query); }
            catch (Exception ex) { result = new global::MIF.MIResult() { Origin = GetType().Name, ErrorMessage = ex.ToSummaryString() }; }
            return result;
        }
    }

}
