/*
 * Builds a predicate over repository monitor status by chaining named filters. Each call adds one
 * filter that must also pass, after the filter passed in as previous. For example, building
 * "Writable" on top of "ServicesAll" admits only statuses that pass the service check and can
 * write.
 */
using Communication.Client;
using Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORLERIA.Repositories
{
    public static class RepositoryFiltering
    {
        public delegate bool RepositoryFilterMethod(Data.RepositoryMonitorStatus argument);

        public static RepositoryFilterMethod BuildRepositoryFilter(string property, string condition, RepositoryFilterMethod previous = null)
        {
            // intial selected constraint to pass all data.

            RepositoryFilterMethod current = previous ?? (_ => true);

            // add in the clients filters.
#pragma warning disable CS0612

            switch (property)
            {
                case "ServicesAll":
                    {
                        current = Compose(current, BuildRepositoryServiceFilter(condition));
                        break;
                    }
                case "Writable":
                    {
                        // A status without a session counts as not writable.
                        current = Compose(current, (Data.RepositoryMonitorStatus a) => a.Session?.CanWrite() ?? false);
                        break;
                    }
                default:
                    // Unknown property names throw rather than being ignored.
                    throw new ArgumentException("E4982-18: repository filter " + property.Quote() + " was not supported.");
            }

            return current;
        }

        private static RepositoryFilterMethod Compose(RepositoryFilterMethod left, RepositoryFilterMethod right)
        {
            // The right filter runs only when the left one passes.
            return (a) => left(a) ? right(a) : false;
        }

        /// <summary>
        /// True when the session lists any one of the requested services. When none match and
        /// "cube/home-5028" was requested, the session's write permission decides instead. Without
        /// a session the result is false.
        /// </summary>
        private static bool RepositoryServiceSupported(Data.RepositoryMonitorStatus a, HashSet<string> servicestolookfor)
        {
            bool result = false;
            Data.RepositorySessionStatus ss = a.Session;
            if (ss != null)
            {
                IEnumerable<string> repos = ss.RepositoryServices;
                if (repos != null)
                {
                    result = repos.Any(r => servicestolookfor.Contains(r));
                }

                if (result == false)
                {
                    if (servicestolookfor.Contains("cube/home-5028"))
                    {
                        result = ss.CanWrite();
                    }
                }
            }
            return result;
        }

        private static RepositoryFilterMethod BuildRepositoryServiceFilter(string condition)
        {
            // Splitting keeps empty entries, so "a, b" yields the set {"a", "", "b"}.
            HashSet<string> services = condition.Split(new[] { ' ', ',', ';' }).Select(s => s.Trim()).ToHashSet();
            
            RepositoryFilterMethod clientconstraint = a => RepositoryServiceSupported(a, services);

            return clientconstraint;
        }
    }
}
