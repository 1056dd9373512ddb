/*
 * Creates activation codes by running an activation send command on the execution target and
 * remembers the latest code for each subscriber so it can be queried later. Both methods share the
 * dictionary and guard it with the same lock.
 */
using QUASADEX;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identity.Results;
using QUASADEX.Extensions;
using Security;
using System;
using System.Collections.Generic;

namespace Communication.Server.DIGID
{
    internal class ActivationManager : IActivationManager
    {
        private readonly IExecutionTarget _target;

        /// <summary>
        /// The last code created here, by subscriber name.
        /// </summary>
        private readonly Dictionary<string, string> _codes = new Dictionary<string, string>();

        public ActivationManager(IExecutionTarget target) => _target = target;

        public String CreateActivationCode(String subscribername)
        {
            var node = new ActivationSendCommand();

            node.SubscriberName = subscribername;
            node.Context = this;

            _target.ExecuteExtract(node, out ActivationSendResult result);

            // A second code for the same subscriber replaces the first; the command itself runs
            // outside the lock, so only the store is serialised.
            lock (_codes)
            {
                _codes[subscribername] = result.ActivationCode;
            }

            return result.ActivationCode;
        }

        /// <summary>
        /// The last code this manager created for the subscriber, or null.
        /// </summary>
        public String QueryLastActivationCode(String name)
        {
            lock (_codes)
            {
                return _codes.TryGetValue(name, out var code) ? code : null;
            }
        }
	}
}
