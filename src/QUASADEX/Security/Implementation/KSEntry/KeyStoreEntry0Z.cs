/*
 * Final abstract layer of the key-store entry; concrete entries inherit the open state machine
 * from it unchanged.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using Common;

namespace                   QUASADEX.Security.Implementation.KSEntry
{
    [SuppressMessage("Design", "CA1063:Implement IDisposable Correctly", Justification = "Reviewed")]
    internal abstract class     KeyStoreEntry0Z: KeyStoreEntry02Open
    {
        protected                   KeyStoreEntry0Z()
        {
        }
    }
}
