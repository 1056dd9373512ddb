/*
 * Implements help. Parse takes the first token as an optional topic, LoadHelpText maps it to an
 * assembly resource and reads it, and Execute prints the text when one was found. TranslateTopic
 * lets a topic found in the command map resolve to the first name declared on its command type, so
 * several names can share one resource.
 */
using Common;
using DORLERIA.Shell.Abstract;
using DORLERIA.Shell.Attributes;
using DORLERIA.Shell.Commands;
using System.Linq;
using System.Reflection;

namespace DORLERIA.Shell.Model
{
    [CommandName("help")]
    internal class HelpInstruction : InstructionModel
    {
        public string Topic { get; set; }

        public HelpInstruction()
        {
        }

        public static HelpInstruction Parse(System.Collections.Generic.IEnumerable<string> tokens)
        {
            var i = new HelpInstruction();

            // With no tokens Topic stays null, which selects the general help resource.
            i.Topic = tokens.FirstOrDefault();
            return i;
        }

        public override void Execute(IInstructionContext ic)
        {
            var text = LoadHelpText(Topic);
            if (text != null)
            {
                ic.Print(text);
            }
        }

        public static string LoadHelpText(string topic = null)
        {
            string text;
            var assembly = typeof(HelpInstruction).Assembly;

            topic = TranslateTopic(topic);
            try
            {
                // A null topic gives help.txt; a topic such as print gives help.print.txt.
                var resource = "help" + (topic == null ? null : "." + topic) + ".txt";

                using (var reader = new System.IO.StreamReader(assembly.GetResourceStream(resource)))
                {
                    text = reader.ReadToEnd();
                }
            }
            catch (System.Exception e)
            {
                // Any failure, such as a missing resource, is logged as a warning and becomes a
                // null result, which Execute skips without printing.
                e = e.PruneToSignificant();
                Log.Warning("M4423-01: help topic " + topic.Quote() + " unavailable.", e);
                text = null;
            }
            return text;
        }

        private static string TranslateTopic(string topic)
        {
            MethodInfo mi;

            if (topic != null && CommandParser.CommandMap.TryGetValue(topic, out mi))
            {
                // If the declaring type has no command names, the topic given is kept unchanged.
                topic = CommandParser.GetCommandNames(mi.DeclaringType).FirstOrDefault() ?? topic;
            }
            return topic;
        }
    }
}
