/*
 * Implements message-listing. ExecuteAsync reads messages from the context's message store with
 * default reading parameters, prints them and stores them in Result. Parse accepts no arguments at
 * all: any token, option or not, throws.
 */
using DORLERIA.Interfaces;
using DORLERIA.Publications.Data;
using DORLERIA.Shell.Abstract;
using DORLERIA.Shell.Attributes;
using Common;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DORLERIA.Shell.Model
{
    [CommandName("message-listing", "ml")]
    public class MessageListingInstruction : InstructionModelAsync
    {
        public MessageResultCollection Result
        {
            get;
            private set;
        }

        public static MessageListingInstruction Parse(IEnumerable<string> tokens)
        {
            // t never leaves 1, so every token reaches the same branch.
            var t = 1;
            var r = new MessageListingInstruction();

            foreach (var s in tokens)
            {
                switch (t)
                {
                    case 1:
                        if (s.StartsWith("-"))
                        {
                            string part;

                            switch (part = s)
                            {
                                // No options are defined, so every dash token falls through to
                                // default.
                                default:
                                    throw new ArgumentException("E4530-09: option " + s.Quote() + " was not supported.");
                            }
                        }
                        else
                        {
                            throw new ArgumentException("E4530-10: argument not supported.");
                        }
                }
            }
            return r;
        }

        public override async Task ExecuteAsync(IInstructionContext ic)
        {
            // The empty initializer leaves the choice of which messages are read to the
            // parameters' own defaults.
            var parameter = new MessageReadingParameters
            {

            };
            var messages = await ic.Collections.Messages.Read(parameter);
            await ic.PrintMessages(messages);

            // Result is set only after printing finishes; if reading or printing throws, Result
            // keeps its previous value.
            Result = messages;
        }
    }
}
