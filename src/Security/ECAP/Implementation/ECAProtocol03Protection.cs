/*
 * Tracks which protection methods have been requested, either through the ProtectionSelector
 * parameter or from selector elements received from the peer. This set drives both the selector
 * elements sent out and the protection method chosen lazily. Identifier 1 is the one recognized
 * value and maps to Aes3056ProtectionMethod. Because the choice is lazy, the first read of
 * ProtectionSelector fixes it, and later requests do not change it.
 */
using System;
using System.Collections.Generic;
using Security.Interfaces;
using Security.ECAP.Elements;
using Security.Methods.Symmetric;

namespace Security.ECAP.Implementation {
    // Abstract Level 03
    internal abstract class ECAProtocol03Protection:ECAProtocol02Parameters {
        /// <summary>
        /// A set, so repeated requests for one identifier collapse.
        /// </summary>
        readonly HashSet<Int64> _pmrequested;
        readonly Lazy<Object> _selector;

        public override Object ProtectionSelector {
            get { return _selector.Value; }
        }

        protected ECAProtocol03Protection(ProtocolState initialstate):base(initialstate) {
            _pmrequested=new HashSet<Int64>();
            _selector=new Lazy<object>(ValidateProtectionSelector);
        }

        protected override void ProcessProtectionSelector(ProtectionSelectorElement selector) {
            AddRequestedSelector(selector.Identifier);
        }

        /// <summary>
        /// Yields one selector element for identifier 1 when it was requested, and nothing
        /// otherwise.
        /// </summary>
        protected IEnumerable<ProtectionSelectorElement> GenerateProtectionSelector() {
            if(_pmrequested.Contains(1)) {
                yield return new ProtectionSelectorElement {
                    Identifier=1
                };
            }
        }

        /// <summary>
        /// Handles the ProtectionSelector key here, before the reflection-based lookup in the base
        /// level.
        /// </summary>
        protected override Boolean OnParameterSet(string key,Object value) {
            if(key == "ProtectionSelector") {
                AddRequestedSelector(Convert.ToInt64(value));
                return true;
            }

            return base.OnParameterSet(key,value);
        }

        protected void AddRequestedSelector(Int64 value) {
            _pmrequested.Add(Convert.ToInt64(value));
        }

        Object ValidateProtectionSelector() {
            if(_pmrequested.Contains(1)) {
                return new Aes3056ProtectionMethod();
            }

            return null;
        }
    }
}
