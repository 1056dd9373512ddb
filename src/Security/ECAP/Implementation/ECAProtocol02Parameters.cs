/*
 * Turns SetParameter calls into member assignments by name, going through the OnParameterSet chain
 * and throwing when no level accepts the key.
 */
using System;
using System.Linq;
using Common;

namespace Security.ECAP.Implementation {
    // Abstract Level 02
    internal abstract class ECAProtocol02Parameters:ECAProtocol01State {
        protected ECAProtocol02Parameters(ProtocolState initialstate):base(initialstate) {
        }

        public override void SetParameter(string key,Object value) {
            if(!OnParameterSet(key,value))
                throw new ArgumentException("E3231-15: ECAP instance ["+GetType().Name+"] does not support parameter "+key.Quote()+".");
        }

        /// <summary>
        /// Only members declared on the concrete runtime type match. For example, a key naming a
        /// member of ECAProtocolServer is set there, while a member declared on a base class falls
        /// through to the next level.
        /// </summary>
        protected override Boolean OnParameterSet(string key,Object value) {
            var type=GetType();
            var m=type.GetDataMembers().Where(_=>_.Name==key).Where(_=>_.Info.DeclaringType==type).FirstOrDefault();

            if(m != null) {
                m.SetValue(this,value);
                return true;
            }

            return base.OnParameterSet(key,value);
        }
    }
}
