/*
 * A session condition that holds a command. The property is get-only, so only the constructor can
 * set it, and the parameterless constructor leaves it null.
 */
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Session.Conditions
{
    public class SessionAllowRemoteCommandCondition : SessionCondition
    {
        public object Command
        {
            get;
        }

        public SessionAllowRemoteCommandCondition()
        {
        }

        public SessionAllowRemoteCommandCondition(object command)
        {
            this.Command = command;
        }
    }
}
