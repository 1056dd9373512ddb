/*
 * Builds a change-set key by joining the collection URI, author, change-set ID and round-trip time
 * text with ':' and passing the result to ToSHA256; the ChangeSet overload pulls out the time and
 * ID first.
 */
using System;

using Common;

using DORLERIA.Changes;
using DORLERIA.Content.Streams;

namespace DORLERIA.Database
{
    public static class DORLERIADatabaseComputations
    {
        public static byte[] ComputeChangeSetKey(string colluri, string author, ChangeSet changeset)
        {
            // The key depends on the time, so a change set without a ChangeTime is rejected.
            if (!changeset.ChangeTime.HasValue)
            {
                throw new ArgumentNullException("ChangeTime");
            }

            DateTime time = changeset.ChangeTime.Value;

            return ComputeChangeSetKey(colluri, author, time, changeset.ID);
        }

        public static byte[] ComputeChangeSetKey(string colluri, string author, DateTime changetime, string csid)
        {
            // The "O" format keeps full tick precision, so two times one tick apart give different
            // keys.
            string sepstr = new string[]
            {
                colluri,
                author,
                csid,
                changetime.ToString("O")
            }.ToSeparatorList(":");

            return sepstr.ToSHA256();
        }
    }
}
