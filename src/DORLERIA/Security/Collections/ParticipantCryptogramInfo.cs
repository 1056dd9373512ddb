/*
 * Holds a user's key identifier together with the cryptogram and container changes found by a
 * repository search.
 */
using DORLERIA.Changes;
using DORLERIA.Publications.Data;

namespace DORLERIA.Security.Collections
{
    public class ParticipantCryptogramInfo
    {
        public string KeyIdentifier;
        public Change Cryptogram;
        public Change Container;
        public string UserName;

        public ParticipantCryptogramInfo() { }
    }
}
