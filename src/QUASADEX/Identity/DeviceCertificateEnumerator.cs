/*
 * Lists the device's identities by reading the execution target's device security directory and
 * yielding one reference for each subdirectory whose name passes the qualified-name check.
 */
using QUASADEX.Commands;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Platform;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using System.Collections.Generic;
using System.IO;

namespace QUASADEX.Identity
{
    internal class DeviceCertificateEnumerator : CertificateEnumerator
    {
        private readonly IExecutionTarget _target;

        public DeviceCertificateEnumerator(IExecutionTarget et)
        {
            _target = et;
        }

        public override IEnumerable<IIdentityReference> Execute()
        {
            string directory = _target.GetPlatformDirectory(new DeviceSecurityDirectorySpecifier());

            // Iteration is deferred, so the directory is only read when the caller enumerates.
            // GetDirectories returns full paths, so GetFileName keeps only the last segment.
            foreach (string sub in Directory.GetDirectories(directory))
            {
                string name = Path.GetFileName(sub);
                if (!Common.NameValidation.IsQualifiedName(name)) continue;

                yield return new IdentityReference(){ QualifiedName = name };
            }
        }
    }
}
