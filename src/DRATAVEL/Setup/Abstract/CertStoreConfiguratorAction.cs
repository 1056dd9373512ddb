/*
 * Walks every combination of the store locations and store names listed by PfxChainValidator,
 * opens each X509 store with OpenFlags and hands its certificates, sorted by subject, to
 * OnVisitCertificate. Subclasses shape the walk through three hooks: OnVisitStore can skip a
 * store, OnVisitCertificate acts on one certificate, and OnVisitError receives any exception
 * raised while opening or visiting a store. After an error the walk goes on with the next store.
 */
#region -- using --

using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

using Common;

using DORLERIA.Security;

#endregion

namespace DRATAVEL.Setup.Abstract
{
    internal abstract class CertStoreConfiguratorAction : ConfiguratorAction
    {
        /// <summary>
        /// Read-only by default, so a subclass that removes or adds certificates must override this
        /// with ReadWrite, or its store changes raise and land in OnVisitError.
        /// </summary>
        protected virtual OpenFlags OpenFlags => OpenFlags.ReadOnly;

        protected void EnumerateStores()
        {
            foreach (StoreLocation location in PfxChainValidator.StoreLocations)
            {
                foreach (StoreName name in PfxChainValidator.StoreNames)
                {
                    // Returning false skips the store without opening it.
                    if( !OnVisitStore( location, name ) )
                        continue;

                    try
                    {
                        using (X509Store store = new X509Store(name, location))
                        {
                            store.Open(OpenFlags);
                            // OrderBy buffers the whole collection before it yields, so a visitor
                            // may remove the current certificate from the store without disturbing
                            // this loop.
                            foreach (X509Certificate2 cert in store.Certificates.Cast<X509Certificate2>().OrderBy( c => c.Subject ))
                            	OnVisitCertificate( location, name, store, cert );
                        }
                    }
					catch( Exception ex )
					{
                    	OnVisitError( location, name, ex );
					}
                }
            }
        }

        protected virtual void OnVisitCertificate( StoreLocation location, StoreName name, X509Store store, X509Certificate2 cert )
        {
        }

        protected virtual bool OnVisitStore( StoreLocation location, StoreName name )
        {
            return true;
        }

        protected virtual void OnVisitError( StoreLocation location, StoreName name, Exception error )
        {
        }
    }
}
