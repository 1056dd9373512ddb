/*
 * Holds the current protocol state for the class stack, requires construction with an Initial
 * state, and traces every state change.
 */
using System;
using Security.ECAP.States;

namespace Security.ECAP.Implementation {
    // Abstract Level 01
    internal abstract class ECAProtocol01State:ECAProtocol00Abstract {
        ProtocolState _state;

        protected sealed override ProtocolState State {
            get { return _state; }
        }

        protected ECAProtocol01State(ProtocolState initialstate) {
            if(!(initialstate is Initial))
                throw new ArgumentException("E2197-14: initial protocol state required.");

            _state=initialstate;
        }

        /// <summary>
        /// Compares by reference, so passing a new instance of the same state class still counts as
        /// a change and is traced.
        /// </summary>
        protected void SetState(ProtocolState snew) {
            if(_state!=snew) {
                Trace("state ["+_state.ToString().PadRight(30)+"] ----> ["+snew+"]");
                _state=snew;
            }
        }
    }
}
