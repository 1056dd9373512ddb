/*
 * Implements notify. Parse builds a kind, an optional instance and optional content from the
 * tokens. ExecuteAsync passes the three to the notification dispatcher and awaits it. Kind starts
 * with a default value, which any bare token replaces.
 */
using DORLERIA.Notifications;
using DORLERIA.Shell.Abstract;
using DORLERIA.Shell.Attributes;
using Common;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DORLERIA.Shell.Model
{
    [CommandName("notify")]
    public class NotifyInstruction : InstructionModelAsync
    {
        public string Kind { get; set; }

        public string Instance { get; set; }

        public string Content { get; set; }

        public NotifyInstruction()
        {
            Kind = "dorleria:notification:default";
        }

        public static NotifyInstruction Parse(IEnumerable<string> tokens)
        {
            // In state 1, p reads options or the kind. -u makes the next token the instance and -c
            // makes the next token the content, and parsing then returns to state 1. Example:
            // alert -u host1 -c note gives Kind alert, Instance host1 and Content note. The value
            // after -u or -c is taken as is, even if it starts with a dash. A later bare token
            // overrides an earlier kind, and a trailing -u or -c leaves its field null.
            var p = 1;
            var obj = new NotifyInstruction();

            foreach (var token in tokens)
            {
                switch (p)
                {
                    case 1:
                        if (token.StartsWith("-"))
                        {
                            switch (token)
                            {
                                case "-u":
                                    p = 2;
                                    break;

                                case "-c":
                                    p = 3;
                                    break;

                                default:
                                    throw new ArgumentException("E5096-18: option " + token.Quote() + " was not supported.");
                            }
                        }
                        else
                        {
                            obj.Kind = token;
                        }
                        break;

                    case 2:
                        obj.Instance = token;
                        p = 1;
                        break;

                    case 3:
                        obj.Content = token;
                        p = 1;
                        break;
                }
            }
            return obj;
        }

        public override async Task ExecuteAsync(IInstructionContext ic)
        {
            await NotificationDispatcher.Raise(Kind, Instance, this.Content);
        }
    }
}
