using System.Collections.Generic;

namespace DRATAVEL.Data
{
    /// <summary>
    /// Status record of the repository.
    /// </summary>
    public class RepositoryStatus
    {
        public string Location;

        public string Owner;

        public RepositoryKind Kind;

        public List<string> Services;
    }
}
