/*
 * Abstract base for catalogs: subclasses supply Read, Update, Delete and Commit, and get a
 * per-instance lock object plus debug tracing, switched by a verbose trace flag and compiled in
 * only under the DEBUG or VERBOSE symbols.
 */
using Common;
using Security.Diagnostics;
using Security.Interfaces;
using Security.Interfaces.Catalogs;
using System.Collections.Generic;
using System.Diagnostics;

namespace Security.Catalogs.Abstract
{
    public abstract class Catalog : ICatalog
    {
        public abstract IEnumerable<CatalogKeyRecord> Read();
        public abstract void Update(CatalogKeyRecord record);
        public abstract void Delete(byte[] keyid);
        public abstract void Commit();

        protected object SyncRoot { get; }

        public Catalog()
        {
            this.SyncRoot = new object();
        }

        protected virtual bool ShowVerbose
        {
            get { return ClassTrace.IsTraceEnabled(typeof(KeyCatalogVerboseTraceFlag)); }
        }

        /// <summary>
        /// Type name plus the hash code as eight upper-case hex digits; a hash of 255 in
        /// VolatileCatalog gives "VolatileCatalog(000000FF)".
        /// </summary>
        protected string DebugPrefix
        {
            get { return this.GetType().Name + "(" + this.GetHashCode().ToString("X8") + ")"; }
        }

        /// <summary>
        /// Without DEBUG the call and its argument evaluation vanish; the header left-aligns the
        /// prefix in a 30-character field.
        /// </summary>
        [Conditional("DEBUG")]
        protected void Trace(bool condition, string message, params object[] data)
        {
            if (condition)
            {
                Log.CreateDebug().WithHeader("[{0,-30}] {1}", DebugPrefix, message).WithData(data).Submit();
            }
        }

        [Conditional("DEBUG")]
        protected void Trace(string message, params object[] data)
        {
            this.Trace(this.ShowVerbose, message, data);
        }

        /// <summary>
        /// Compiled in only when VERBOSE is defined, independent of DEBUG and of the verbose flag.
        /// </summary>
        [Conditional("VERBOSE")]
        protected void TraceProtection(string format, params object[] args)
        {
            Log.Debug(format, args);
        }
    } // Catalog
}
