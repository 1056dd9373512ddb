/*
 * Carries the endpoint location and caller security context used to create a repository driver.
 */
using Security.Context;

namespace DORLERIA.Repositories
{
    public class RepositoryDriverParameters
    {
        public string Location;
        public ISecurityContext Security;
    }
}
