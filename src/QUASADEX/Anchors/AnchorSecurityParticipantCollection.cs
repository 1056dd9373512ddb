/*
 * Read-only snapshot of participants. The constructor copies the given sequence into an array,
 * enumeration walks that array, and both lookup by address and adding throw NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QUASADEX.Interfaces;

namespace QUASADEX.Anchors
{
    #region class AnchorSecurityParticipantCollection
    internal class AnchorSecurityParticipantCollection : IParticipantCollection
    {
        private readonly IParticipant[] participants;

        /// <summary>
        /// Cast over an IParticipant array changes nothing but supplies the generic enumerator.
        /// </summary>
        public IEnumerator<IParticipant> GetEnumerator() => participants.Cast<IParticipant>().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => participants.GetEnumerator();

        internal AnchorSecurityParticipantCollection(IEnumerable<IParticipant> arguments)
        {
            // ToArray copies the sequence, so later changes to the source do not show here; a null
            // sequence throws from ToArray.
            participants = arguments.ToArray();
        }

        public bool TryGetValue(string address, out IParticipant result) { throw new NotSupportedException("anchor security participant collection does not support lookup."); }
        public void Add(IParticipant participant) { throw new NotSupportedException("E3655-03: anchor security participant collection could not be modified."); }
    }
    #endregion
}
