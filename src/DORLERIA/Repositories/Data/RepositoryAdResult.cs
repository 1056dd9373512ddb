/*
 * Describes one advertised repository with its display text, links, origin and offered services.
 */
using System.Collections.Generic;
using DORLERIA.Publications.Data;

namespace DORLERIA.Repositories.Data
{
    public class RepositoryAdResult
    {
        public string DisplayName;
        public string Description;
        public string HomePageURI;
        public string LogoURI;
        public string RepositoryURI;
        public string ResultOrigin;
        public List<ServiceDescriptor> Services;
    }
}
