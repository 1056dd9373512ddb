/*
 * Keeps one process-wide object that connects the program to the shared MIF manager. Start starts
 * the named pipe provider and creates a log collector if none exists yet. It then registers the
 * performance statistics source. ProgramName reads and writes the manager's name directly and does
 * not touch this instance.
 */
using DRATAVEL.MIF;
using System;
using System.Linq;
using Common;
using Common.Statistics;
using MIF;
using MIF.Provider;
using MIF.Logging;
using Common.Stateful;
using MIF.Data;

namespace DRATAVEL.MIF
{
    public class DRATAVELMIF : StatefulObject
    {
        /// <summary>
        /// The static Lazy builds the single instance on first use, and every later read returns
        /// that same object.
        /// </summary>
        public static DRATAVELMIF Instance => DRATAVELMIF._instance.Value;

        protected MINamedPipeProvider NamedPipeProvider { get; }

        protected MILogCollector LogCollector { get; private set; }

        protected static MIManager Manager => MIManager.Instance;

        public static string ProgramName { get => Manager.ProgramName; set => Manager.ProgramName = value; }

        #region Constructor

        public DRATAVELMIF()
        {
            this.NamedPipeProvider = new MINamedPipeProvider();
        }

        #endregion

        #region StatefulObject

        private class Starting : StateBase { }

        private class Running : StateBase { }

        #endregion

        #region Static interface

        private static readonly Lazy<DRATAVELMIF> _instance = new Lazy<DRATAVELMIF>(() => new DRATAVELMIF());

        public static void Start()
        {
            Instance.NamedPipeProvider.Start();

            // Only the first Start call creates a collector. The provider start and the source
            // registration run again on each call.
            if (Instance.LogCollector == null)
            {
                Instance.LogCollector = new MILogCollector();
            }

            RegisterStaticSources();
        }

        /// <summary>
        /// Wraps the key and tags into MISourceParameters for the manager. Duplicate tags collapse
        /// in the set, and passing no tags gives an empty set.
        /// </summary>
        public static void RegisterSource(object source, string key, params string[] tags)
        {
            var mip = new MISourceParameters
            {
                Key = key,
                Tags = tags.ToHashSet()
            };

            Manager.Register(source, mip);
        }

        private static void RegisterStaticSources()
        {
            RegisterSource(new MIPerformanceStatistics(), "Performance");
        }

        #endregion
    }
}
