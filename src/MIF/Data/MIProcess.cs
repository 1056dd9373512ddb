/*
 * Process record with id, user and domain, GC memory, command line, entry assembly and
 * implementation. Only CommandLine has an attribute, which marks its column hidden.
 */
using Common;
using MIF.Data.Attributes;

namespace MIF.Data
{
    /// <summary>
    /// Process information
    /// </summary>
    public class MIProcess
    {
        public int ProcessIdentifier;

        public string UserName;

        public string DomainName;

        public long GCMemory;

        [MIColumnHidden]public string CommandLine;

        public string EntryAssembly;

        public string Implementation;
    }
}
