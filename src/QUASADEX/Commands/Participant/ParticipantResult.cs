using Common; using Common.Logging; using System.Xml.Serialization;
using QUASADEX.Attributes;
using System;
using QUASADEX.Commands.Network;

namespace QUASADEX.Commands.Participant
{
	/// <summary>
	/// State is meaningful only for a cube whose state is not OK; other kinds leave it at its
	/// default.
	/// </summary>
	public class ParticipantResult
    {
        public string Kind;                // "Cube", "Application" etc
        public object SourceID;
        public object Identity;     // An IdentitySpecifier or null
        public DateTime? LastUpdate;

        // This is reported only for a cube when the state isn't OK

        public ObjectState State;
    }

    public class ParticipantResultCollection : RecordSource<ParticipantResult>
    {
        public ParticipantResult[] Items;
        public ObjectState Disposition;
        /// <summary>
        /// This returns the array as is, which may be null when Items was never set.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<object> GetRecords() { return Items; }
    }
}
