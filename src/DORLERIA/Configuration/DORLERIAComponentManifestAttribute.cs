using System;

namespace DORLERIA.Configuration
{
    /// <summary>
    /// Names the component type set an assembly contributes to the DORLERIA configuration.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class DORLERIAComponentManifestAttribute : Attribute
    {
        public Type TypeSet { get; }

        public DORLERIAComponentManifestAttribute(Type typeset)
        {
            TypeSet = typeset;
        }
    }
}
