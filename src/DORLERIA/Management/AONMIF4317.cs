/*
 * Process-wide entry point that connects this program's management sources to the shared
 * MIManager. Start starts the named-pipe provider held in PP, creates LC if it is not set yet, and
 * registers the I/O monitor source. RegisterSource adds further sources under a key and tags,
 * wrapping collection managers so they can answer queries.
 */
using DORLERIA.Streams.Diagnostics;
using Common;
using MIF;
using MIF.Logging;
using MIF.Provider;
using System;
using System.Linq;
using System.Linq.Expressions;

using Common.Collections;
using MIF.Data;
using MIF.Data.RecordSets;
using DORLERIA.Management.Data;
using DORLERIA.Management.Abstract;

namespace DORLERIA.Management
{
    public class AONMIF4317 : Common.Stateful.StatefulObject
    {

        /// <summary>
        /// Lazy&lt;T&gt; by default builds the single instance only once, even when first accessed
        /// concurrently.
        /// </summary>
        static readonly Lazy<AONMIF4317> _instance = new Lazy<AONMIF4317>(() => new AONMIF4317());
        public static AONMIF4317 Instance => _instance.Value;

        protected MINamedPipeProvider PP { get; }

        protected MILogCollector LC { get; private set; }

        protected static MIManager Manager => MIManager.Instance;

        public static string ProgramName { get => Manager.ProgramName; set => Manager.ProgramName = value; }

        public AONMIF4317() 
            => PP = new MINamedPipeProvider();

        public static void Start()
        {
            Instance.PP.Start();

            // Repeated Start calls keep the existing LC instead of replacing it.
            if (Instance.LC == null)
            {
                Instance.LC = new MILogCollector();
            }

            RegisterStaticSources();
        }
        public static void RegisterSource(object source, string key, params string[] tags)
        {
            // Collection managers are wrapped in a CollectionManagerMISource, so they are served
            // through its Collections and Locks queries.
            if (source is ICollectionManager collection)
            {
                source = new CollectionManagerMISource(collection);
            }

            // Tags becomes a set, so duplicate tags collapse, and calling without tags gives an
            // empty set.
            Manager.Register(source, new MISourceParameters { Key = key, Tags = tags.ToHashSet() });
        }

        private static void RegisterStaticSources()
        {
            Manager.Register(new IoMonitorMISource(),   new MISourceParameters { Key = "IoMonitor" });
        }

        class Starting : StateBase { }
        class Running : StateBase { }


    }
}
