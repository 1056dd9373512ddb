using System;

namespace SQL2DB.Client {
   /// <summary>
   /// Installer for VDB database file, must be compatible to data engine.
   /// </summary>
   /// <threadsafety static="true" instance="false" />
    public class VdbLibraryInstaller {

        /// <summary>
        /// Installs nothing; it only throws when the engine library reports it is not installed.
        /// </summary>
        public void Install() {
            if (!LibraryInstaller.IsLibraryInstalled) {
                throw new ApplicationException("E5141-03: SQL2DB database library unavailable.");
            }
        }

    }
}
