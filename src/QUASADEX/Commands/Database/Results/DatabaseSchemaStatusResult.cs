/*
 * Reports one application's schema state: its versions and its table and other counts.
 */
using QUASADEX;

namespace QUASADEX.Commands.Database.Results
{
    public class DatabaseSchemaStatusResult
    {
        public ObjectState Disposition;

        public string ApplicationName;

        public string CurrentVersion;

        public string NewVersion;

        public int TableCount;

        public int OtherCount;
    }
}
