using System.Collections.Generic;
using System.Linq;
using Communication.Interfaces.DAV;
using Communication.Server.DAV.Conditions.Elements;

namespace Communication.Server.DAV
{
    /// <summary>
    /// The condition of a request's If header (RFC 4918, section 10.4): its lists, each tagged
    /// with a resource or not. Without an If header it is empty.
    /// </summary>
    public class DAVCondition : IDAVCondition
    {
        public IEnumerable<TopLevelList> Lists { get; }

        public DAVCondition(IEnumerable<TopLevelList> lists = null)
        {
            Lists = (lists ?? Enumerable.Empty<TopLevelList>()).ToList();
        }

        /// <summary>
        /// The lock tokens the condition submits; a token under "Not" is no submission.
        /// </summary>
        public IEnumerable<string> GetLockTokens() =>
            Lists.SelectMany(l => l.GetAll()).OfType<StateToken>().Select(t => t.Value.Key).Distinct();
    }
}
