using System;
using System.Threading.Tasks;
using QUASADEX.Commands;
using QUASADEX.Commands.Identity;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes;
using QUASADEX.StereoTypes.Notifications;
using QUASADEX.StereoTypes.Trust;
using QUASADEX.Trust;
using QUASADEX.Trust.Statements;
using Common;

namespace QUASADEX.Identity.Implementation.Manager
{
    abstract class IdentityManager03Inquiry : IdentityManager02DefaultIdentity
    {
        public IdentityManager03Inquiry(IExecutionTarget et) : base(et)
        {
        }
        /// <summary>
        /// Each new default identity starts one background inquiry; the setter is not blocked by
        /// it.
        /// </summary>
        protected override void OnDefaultIdentitySet()
        {
            base.OnDefaultIdentitySet();

            if(DefaultPrincipal!=null)
            {
                // The principal is read once here and passed in, so the inquiry keeps this
                // identity even if the default changes meanwhile.
                Task.Run(()=>InquiryWork(DefaultPrincipal));
            }
        }
        private void InquiryWork(IPrincipalHandle principal)
        {
            try
            {
                // The inquiry must run before the default identity is connected, so that its
                // preferences can be found first.
                Target.Execute
                (
                    new IdentityInquiryCommand(){ Actor = principal  }.WithAll()
                    // Obfuscated-identity-plugin will request this to find out the
                    // obfuscation prefs of this device. The identity that we are
                    // going to connect to the environment might likely be found by
                    // the preferences it contains. For this reason, we must give
                    // it a chance to pre-query before we start connecting the
                    // default identity.
                );
            }
            catch(Exception e)
            {
                // A failed inquiry is only logged, never rethrown, because it runs on a pool
                // thread where no caller would observe it.
                Log.CreateDebug().WithSeverity(principal.IsTrustedName?LogSeverity.Information:LogSeverity.Notice)
                                .WithHeader("W2560-17: identity manager default principal ["+principal?.ToString()+"] inquiry error ["+e.GetType().Name+"]:")
                                .WithExceptionData(e)
                                .Submit();
            }
        }
    }
}
