using System;
using System.Threading;
using QUASADEX.Commands;
using QUASADEX.Commands.Identity;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Executive;
using Security;
using QUASADEX.StereoTypes;
using QUASADEX.StereoTypes.Notifications;
using QUASADEX.StereoTypes.Trust;
using QUASADEX.Trust;
using QUASADEX.Trust.Statements;
using Common;

namespace QUASADEX.Identity.Implementation.Manager
{
    abstract partial class IdentityManager02DefaultIdentity : IdentityManager00Abstract
    {
        /// <summary>
        /// Read without the lock through DefaultPrincipal; it is written only inside lock(Lock) in
        /// SetDefaultIdentity.
        /// </summary>
        private IPrincipalHandle _defaultidentity;
        public sealed override IPrincipalHandle DefaultPrincipal { get { return _defaultidentity; } }

        public IdentityManager02DefaultIdentity(IExecutionTarget et) : base(et)
        {
        }

        public sealed override void SetDefaultIdentity(IPrincipalHandle handle)
        {
            Boolean send = false;
            
            // Registering with wait set to true first replaces the argument with the manager's own
            // handle, so the checks and the stored value use that handle.
            handle = Register(handle,true);

            // Both checks throw before any state changes, so a principal without a private key or
            // without qualification leaves the current default untouched.
            if (  handle.HasPrivateKey == false  ) throw new PrincipalPrivateKeyUnavailableException("E2184-15: principal "+handle.Name.Quote()+" private-key not available.");
            if ( !IsQualifiedForDefaultIdentity(handle)) throw new PrincipalUntrustedException("E2184-16: principal "+handle.Name.Quote()+" is not eligible for owning a session.");

            // The lock covers only the compare and the swap; send records the change so that
            // callbacks and notifications run outside the lock.
            lock(Lock)
            {
                // Compared by reference; setting the same registered handle again sends no
                // notification.
                if(handle!=_defaultidentity)
                {
                    _defaultidentity = handle;

                    if(Verbose==true) Log.Create(LogSeverity.Information).WithEventCode(this,"SetDefaultIdentity").WithHeader("M2106-02: using identity {0} on target [{1}].",_defaultidentity.GetQualifiedName().Quote(),Target).Submit();
                    
                    send = true;
                }
            }

            // Runs in order: the target owner is told first, then the hook (the inquiry layer
            // starts its background inquiry there), then the notification goes out.
            if(send)
            {
                (Target as IExecutionTargetOwner)?.SetDefaultIdentity(_defaultidentity);

                OnDefaultIdentitySet();

                Target.SendNotification(this,new DefaultIdentityChangeNotificationStereoType(),_defaultidentity);
            }
        }
    }
}
