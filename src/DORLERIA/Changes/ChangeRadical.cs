using System;

namespace DORLERIA.Changes
{
    /// <summary>
    /// The fields of a change other than its name. Immutable: each With method returns a copy.
    /// </summary>
    public sealed class ChangeRadical
    {
        public Template Kind { get; private set; }

        public DateTime? Incarnation { get; private set; }

        public DateTime? ChangeTime { get; private set; }

        public Object Content { get; private set; }

        public Object Author { get; private set; }

        /// <summary>
        /// Ticks of the time the change was recorded.
        /// </summary>
        public Int64 RTS { get; private set; }

        public ChangeRadical(Template kind, DateTime? incarnation = null, DateTime? change = null, Object content = null, Object author = null, Int64 rts = 0L)
        {
            Kind = kind;
            Incarnation = incarnation;
            ChangeTime = change;
            Content = content;
            Author = author;
            RTS = rts;
        }

        private ChangeRadical Copy() => (ChangeRadical)this.MemberwiseClone();

        public ChangeRadical WithKind(Template kind) { var r = Copy(); r.Kind = kind; return r; }

        public ChangeRadical WithIncarnation(DateTime? incarnation) { var r = Copy(); r.Incarnation = incarnation; return r; }

        public ChangeRadical WithChangeTime(DateTime? changetime) { var r = Copy(); r.ChangeTime = changetime; return r; }

        public ChangeRadical WithContent(Object content) { var r = Copy(); r.Content = content; return r; }

        public ChangeRadical WithAuthor(Object author) { var r = Copy(); r.Author = author; return r; }
    }
}
