/*
 * Exposes a read-only permission set and a settable trigger command object.
 */
using System;


using Security;

namespace QUASADEX.Interfaces.Factory
{
    [Common.ObjectFactory]
    public interface IFileUploadHandler
    {
        IPermissionSet Permissions { get; }

        Object TriggerCommand { get; set; }
    }
}
