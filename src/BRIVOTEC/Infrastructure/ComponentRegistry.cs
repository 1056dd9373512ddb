using System.Collections.Generic;

using BRIVOTEC.Infrastructure.Events;

namespace BRIVOTEC.Infrastructure
{
    /// <summary>
    /// The process-wide list of running components (network adapters, nodes, services), which
    /// register themselves when they start and unregister when they stop.
    /// </summary>
    public class ComponentRegistry
    {
        public static ComponentRegistry Instance { get; } = new ComponentRegistry();

        private readonly List<object> _components = new List<object>();

        public event ComponentRegistryEventHandler ComponentAdded;
        public event ComponentRegistryEventHandler ComponentRemoved;

        public void Register(object component)
        {
            lock (_components)
            {
                if (_components.Contains(component)) return;
                _components.Add(component);
            }
            ComponentAdded?.Invoke(this, new ComponentRegistryEventArgs(ComponentRegistryEventCode.Added, component));
        }

        public void UnRegister(object component)
        {
            lock (_components)
            {
                if (!_components.Remove(component)) return;
            }
            ComponentRemoved?.Invoke(this, new ComponentRegistryEventArgs(ComponentRegistryEventCode.Removed, component));
        }

        /// <summary>
        /// A snapshot of the registered components, in order of registration.
        /// </summary>
        public IEnumerable<object> GetComponents()
        {
            lock (_components)
            {
                return _components.ToArray();
            }
        }
    }
}
