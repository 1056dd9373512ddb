/*
 * Builds a notification write from repeatable clauses. Each EVENT appends an intent and each
 * content specifier appends a content, while FROM and URGENT set single fields. The With methods
 * return this, so calls can also be chained in code.
 */
using System.Linq;
using Common;
using QUASADEX.RuntimeTypes;
using QUASADEX.Interfaces;
using QUASADEX.Attributes;
using QUASADEX.Commands.Server;

namespace QUASADEX.Commands.Session
{
    [SyntaxSpecification(@"
        {
            FROM identifier-with-suffix . Source = Translate($) .
        |
            EVENT NotificationStereoType . WithIntent($) .
        |
            URGENT . Urgent = MakeLong(1) .
        |
            ContentSpecifier . WithContent($) .
        }
    ")]
    public class SessionNotifyWriteCommand : SessionCommand, ICommandWithNoCapture
    {
        public object Source;

        public object Target;

        public object[] Contents;

        public StereoType[] Intents;

        /// <summary>
        /// URGENT stores the long 1 through MakeLong. Without URGENT the field stays null.
        /// </summary>
        public object Urgent;

        public object CascadeToParent;

        /// <summary>
        /// Copies the intents into a new array one element longer. With two intents already
        /// present, the call yields three, ending in type. A null array starts from empty.
        /// </summary>
        public SessionNotifyWriteCommand WithIntent(StereoType type)
        {
            this.Intents = (this.Intents ?? new StereoType[0]).Concat(new StereoType[] { type }).ToArray();
            return this;
        }

        /// <summary>
        /// Grows Contents the same way: every call allocates a new array and appends content at the
        /// end.
        /// </summary>
        public SessionNotifyWriteCommand WithContent(object content)
        {
            this.Contents = (this.Contents ?? new object[0]).Concat(new object[] { content }).ToArray();
            return this;
        }
    }
}
