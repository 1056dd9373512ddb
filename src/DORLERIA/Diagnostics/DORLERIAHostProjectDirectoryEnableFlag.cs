/*
 * Declares two empty classes; the listing converter checks the first one's type as a ClassTrace
 * switch.
 */
namespace DORLERIA.Diagnostics {
	public class DORLERIAHostProjectDirectoryEnableFlag {

		public DORLERIAHostProjectDirectoryEnableFlag() {
		}
	}

	public class DORLERIAHostWebDAVIOTraceFlag {
		public DORLERIAHostWebDAVIOTraceFlag() {
		}
	}
}
