/*
 * Handles LOCK through two paths, an awaitable BeginExecute and a synchronous Execute, that follow
 * the same steps. Each path checks preconditions and locks on an existing target or creates a
 * missing one. It then takes a lock when the request carries lock info and sends the lock
 * discovery XML. Because the class derives from DAVAction rather than DAVActionAsync, both paths
 * can be called. The async path records any error and traces the request and response in its
 * finally block. The synchronous path instead sets 423 when the binding returns no token.
 */
using System;
using System.Web;
using Common;
using Communication.Interfaces;
using System.Threading.Tasks;
using System.Threading;
using Communication.Interfaces.DAV;
using System.Security.Cryptography;
using Communication.Server.DAV.Abstract;

namespace Communication.Server.DAV.Actions
{
    internal class DAV_LOCK : DAVAction, IActionAsync
    {
        private TaskCompletionSource<int> Completor { get; }

        public DAV_LOCK(DAVContext davc)
            : base(davc) 
        {
            this.Completor = new TaskCompletionSource<int>();
        }

        public async Task<int> BeginExecute()
        {
            Exception error = null;
            IDAVObject info = this.Info;
            DAVXmlDocument response = null;
            DAVLockToken locktoken = null;

            try
            {
                var p = this.Parameters;
                TraceIO("LOCK", false, Parameters.ToDebugString());

                // An existing target must pass the checks, while a missing one is created first so
                // that the lock applies to a real object.
                if (info.IsExisting)
                    CheckPreconditionsAndLocks(info, true);
                else
                    info = this.FileSystem.CreateFile(info);

                DAVLockSpec lockinfo = this.Parameters.LockInfo;

                // Without lock info no new lock is taken, but the discovery reply is still sent.
                if (lockinfo != null)
                {
                    locktoken = await FS2.LockAsync(info, lockinfo, Parameters.Timeout);
                }

                // Discovery is built for info after any creation, so it describes the object that
                // was just locked.
                response = this.FS2.LockDiscovery(info);

                SendResponse(response);
            }
            catch (Exception ex)
            {
                // Kept so that the summary in the finally block can report the failure before the
                // exception propagates.
                error = ex;
                throw ex.PreserveStackTrace();
            }
            finally
            {
                // The null-conditional access lets the summary still run when Parameters or its
                // document is missing.
                TraceSummary("LOCK", error, this.HC.Request.Headers.ToDebugString(),
                    this.Parameters?.Document?.ToDebugString());
                TraceIO("LOCK", true,
                    response?.ToDebugString(),
                    locktoken?.Key);
            }

            // Returns 0 on success; any failure leaves through the rethrown exception instead.
            return 0;
        }

        public override void Execute()
        {
            IDAVObject info = this.Info;
            TraceIO("LOCK", false, Parameters.ToDebugString());

            if (info.IsExisting)
                CheckPreconditionsAndLocks(info, true);
            else
                info = this.FileSystem.CreateFile(info);

            DAVLockSpec lockinfo = this.Parameters.LockInfo;
            DAVLockToken locktoken;

            if (lockinfo != null)
            {
                // Blocking counterpart of LockAsync. A null token sets 423 Locked, but the method
                // continues and still sends discovery.
                locktoken = FS2.Lock(info, lockinfo, Parameters.Timeout);

                if (locktoken == null)
                    Response.StatusCode = 423;
            }

            // Sent whether or not a lock was granted, so the client sees the current locks.
            DAVXmlDocument disco = this.FS2.LockDiscovery(info);
            TraceIO("LOCK", true, disco.ToDebugString());

            SendResponse(disco);
        }
    }
}
