/*
 * Base journal writer: subclasses supply Start, Write and End. Dispose() routes to the virtual
 * Dispose(true), which does nothing here.
 */
using System;

namespace QUASADEX.Logging
{
    public abstract class JournalWriter : QUASADEX.Interfaces.IJournalWriter
    {
        public abstract void End();
        public abstract void Start(string tag);
        public abstract void Write(string element, object argument);
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
