/*
 * Two empty marker classes; the verbose flag derives from the base flag, so a check against the
 * base type also matches the verbose one.
 */
using Common.Diagnostics;

using DORLERIA.Publications;

namespace DORLERIA.Diagnostics
{
	public class DORLERIAManifestTraceFlag {}
	public class DORLERIAManifestVerboseTraceFlag : DORLERIAManifestTraceFlag {}
}
