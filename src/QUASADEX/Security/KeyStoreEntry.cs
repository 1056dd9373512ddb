/*
 * Represents one keystore slot that the supervisor caches under its id. Open hands an OpenEvent to
 * the base class's event queue, waits for it to be validated and returns the handle that the event
 * produced.
 */
using QUASADEX.Commands.Security;
using QUASADEX.Interfaces;
using QUASADEX.Security.Implementation.KSEntry;
using Common;

namespace QUASADEX.Security
{
    /// <summary>
    /// Implements a Command Factory Entry for Key Store Opening
    /// </summary>
    internal class KeyStoreEntry : KeyStoreEntry0Z
    {
        private readonly KeyStoreSupervisor _parent;
        private readonly KeyStoreLocator _locator;
        private readonly string _key;

        protected override KeyStoreLocator Locator => _locator;

        protected override KeyStoreSupervisor Parent => _parent;

        public KeyStoreEntry(KeyStoreSupervisor parent, string key, KeyStoreLocator locator)
        {
            _parent = parent;
            _locator = locator;
            _key = key;
        }

        /// <summary>
        /// Opens the specified keystore
        /// </summary>
        /// <returns></returns>
        public IKeyStoreHandle Open()
        {
            // Each call queues a fresh OpenEvent, and the handle is taken from the event's Result
            // once WaitAndValidate returns.
            return QueueEvent(new OpenEvent()).WaitAndValidate().Result;
        }
    }
}
