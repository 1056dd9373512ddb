using System;

namespace DORLERIA.Repositories.Data
{
    public class RepositoryMonitorQueryParameters
    {
        /// <summary>
        /// Optional, defaults to current security context.
        /// </summary>
        public string ForUserName;

        /// <summary>
        /// When null, no location filtering is applied.
        /// </summary>
        public Func<IRepositoryLocator, bool> LocationFilter;

        public bool IncludeDisabled;
    }
}
