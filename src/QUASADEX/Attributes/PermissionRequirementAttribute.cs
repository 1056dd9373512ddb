using System;

namespace QUASADEX.Attributes
{
    /// <summary>
    /// Access right that a principal needs to run the command.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PermissionRequirementAttribute : Attribute
    {
        public Type Permission { get; }

        public PermissionRequirementAttribute(Type permission)
        {
            Permission = permission;
        }
    }
}
