/*
 * Holds the results, error and source of one or more advertisement sources.
 */
using System;
using System.Collections.Generic;

namespace DORLERIA.Repositories.Data
{
    public class RepositoryAdCollection
    {
        public Exception Error;
        public List<RepositoryAdResult> Results;
        public string Source;
    }
}
