using System;

namespace BRIVOTEC.Infrastructure.Events
{
    /// <summary>
    /// Tells registry listeners whether a component was added to or removed from the
    /// ComponentRegistry.
    /// </summary>
    public enum ComponentRegistryEventCode
    {
        Added,
        Removed,
    }
    /// <summary>
    /// A component added to or removed from the ComponentRegistry.
    /// </summary>
    public class ComponentRegistryEventArgs : EventArgs
    {
        public ComponentRegistryEventArgs(ComponentRegistryEventCode code, object component)
        {
            Code = code;
            Component = component;
        }

        public ComponentRegistryEventCode Code { get; }
        public object Component { get; }
    }
    /// <summary>
    /// Handler for events related only to the ComponentRegistry.
    /// </summary>
    public delegate void ComponentRegistryEventHandler(Object sender, ComponentRegistryEventArgs args);
}
