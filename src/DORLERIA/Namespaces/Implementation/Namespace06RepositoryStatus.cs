/*
 * Scores repositories for directed stream content: 1.0 for a repository the subclass marks
 * preferred, 0.0 for any other.
 */
using DORLERIA.Streams;

namespace DORLERIA.Namespaces.Implementation
{
    public abstract class Namespace06RepositoryStatus : Namespace05ContentIO, IDirectedStreamOwner
    {
        protected abstract bool IsPreferredRepository(object repository);

        public double GetRepositoryScore(object repository)
            => IsPreferredRepository(repository) ? 1.0 : 0.0;
    }
}
