/*
 * Base for identity operations that carries an identity manager and a storage catalog resolved on
 * demand. SetCatalog records the argument and clears any storage already resolved. Reading Catalog
 * then converts that argument, or the default storage locator when none was set, into cube storage
 * for the current actor, and keeps it until the next SetCatalog. Manager must be assigned through
 * SetManager before it is read.
 */
using System;

namespace QUASADEX.Identity.Abstract
{
    using QUASADEX.Interfaces;
    using QUASADEX.Operations;
    using QUASADEX.Diagnostics;
    using Common;

    internal abstract class IdentityOperation : StandardOperation
    {
        private object _catalogargument;
        private IIdentityManager _manager;
        private ICubeStorage _catalog;

        protected ICubeStorage Catalog
        {
            get { return ValidateCatalog(); }
        }

        protected virtual object DefaultCatalog
        {
            get { return new QUASADEX.Commands.Storage.DefaultStorageLocator(); }
        }
        
        protected IIdentityManager Manager
        {
            get { return _manager ?? throw new InvalidOperationException("E3131-06: identity manager required."); }
        }

        public IdentityOperation(IExecutionContext ec, OperationJournalWriter journal = null) : base(ec, journal)
        {

        }

        protected bool ShowIdentityInformation
        {
            get { return typeof(IdentityPublishTraceFlag).IsTraceEnabled(); }
        }

        // ---------------------------
        // ASSIGNED SETTINGS
        // ---------------------------

        protected void SetManager(IIdentityManager manager)
        {
            _manager = manager;
        }

        protected void SetCatalog(object argument)
        {
            _catalogargument = argument; _catalog = null;
        }

        private ICubeStorage ValidateCatalog()
        {
            // A null argument falls back to DefaultCatalog, which builds a new locator on each
            // read.
            if (_catalog == null)
                _catalog = StorageConverter.ConvertToCubeStorage(EC, _catalogargument ?? DefaultCatalog, Actor);

            return _catalog;
        }
    }
}
