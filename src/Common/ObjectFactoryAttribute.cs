using System;

namespace Common
{
    /// <summary>
    /// On an interface or base class: instances are made through <see cref="ObjectFactory"/>. On a
    /// class: the class is an implementation that the factory considers, and the one with the
    /// highest priority wins (default 0).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = false)]
    public class ObjectFactoryAttribute : Attribute
    {
        public ObjectFactoryAttribute()
        {
        }

        public ObjectFactoryAttribute(int priority)
        {
            Priority = priority;
        }

        public ObjectFactoryAttribute(ObjectFactoryMode mode)
        {
            Mode = mode;
        }

        public ObjectFactoryAttribute(ObjectFactoryCategory category)
        {
            Category = category;
        }

        public int Priority { get; }

        public ObjectFactoryMode Mode { get; }

        public ObjectFactoryCategory Category { get; }

        /// <summary>
        /// A class that makes the instances in place of the factory: it is created once, and its
        /// public CreateInstance(object[]) method is called with the caller's arguments.
        /// </summary>
        public Type Factory { get; set; }
    }
}
