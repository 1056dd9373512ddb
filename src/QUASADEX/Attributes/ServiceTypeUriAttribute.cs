using System;

namespace QUASADEX.Attributes
{
    /// <summary>
    /// Service type URI that the service specifier stands for.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceTypeUriAttribute : Attribute
    {
        public string TypeUri { get; }

        public ServiceTypeUriAttribute(string typeuri)
        {
            TypeUri = typeuri;
        }
    }
}
