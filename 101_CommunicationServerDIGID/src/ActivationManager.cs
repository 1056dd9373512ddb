using QUASADEX;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identity.Results;
using QUASADEX.Extensions;
using Security;
using System;

namespace Communication.Server.DIGID
{
    internal class ActivationManager : IActivationManager
    {
        private readonly IExecutionTarget _target;

        public ActivationManager(IExecutionTarget target) => _target = target;

        /// <summary>
        /// Issues an ActivationSendCommand for the subscriber against the target and returns the
        /// code from the extracted result.
        /// </summary>
        public String CreateActivationCode(String subscribername)
        {
            var node = new ActivationSendCommand();

            node.SubscriberName = subscribername;
            // The manager itself travels with the command as its context.
            node.Context = this;

            _target.ExecuteExtract(node, out ActivationSendResult result);

            return result.ActivationCode;
        }
	}
}
