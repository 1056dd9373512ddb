/*
 * One history entry of a publication: the actor, the time and the event kind.
 */
using System;

namespace DORLERIA.Publications.Data
{
    public class PublicationHistoryRecord
    {
        public string Actor;

        public DateTime EventTime;

        public PublicationEventKind EventKind;

        public string EventKindText;
    }
}
