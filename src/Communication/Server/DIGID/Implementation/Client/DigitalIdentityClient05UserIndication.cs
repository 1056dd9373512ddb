/*
 * Fifth layer, which collects user indications in a list. Indications arrive directly through
 * AddUserIndication or as queued UserIndicationEvents, and a clear event empties the list.
 * UserIndications returns a snapshot array.
 */
using System.Collections.Generic;

namespace Communication.Server.DIGID.Implementation.Client
{
    internal abstract class DigitalIdentityClient05UserIndication : DigitalIdentityClient04Bindings
    {
        // our members

        private readonly List<object> _userindications;

        // properties

        public override object[] UserIndications => GetUserIndications();

        // initialization

        protected DigitalIdentityClient05UserIndication(QUASADEX.IExecutionTarget target) : base(target)
        {
            _userindications = new List<object>();
            return;
        }

        // event processing

        protected override void ProcessClearIndication(DigitalIdentityClient00Abstract.ClearIndicationEvent e)
        {
            _userindications.Clear();
        }

        protected override void ProcessUserIndication(DigitalIdentityClient00Abstract.UserIndicationEvent e)
        {
            AddUserIndication(e.Indication);
        }

        protected override void AddUserIndication(object indication)
        {
            // Additions are checked with ValidateEventProcessing(true), the opposite flag to the
            // one AssignParameter passes.
            ValidateEventProcessing(true);
            _userindications.Add(indication);
        }

        private object[] GetUserIndications()
        {
            // ToArray copies the list, so the returned array does not change when indications are
            // later added or cleared.
            return _userindications.ToArray();
        }
    }
}
