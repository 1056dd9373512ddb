/*
 * Implements print and its aliases type and cat. Parse builds a list of paths, each with its own
 * locality, and a hex-dump flag. Execute opens each path for reading through the context, in
 * order, and prints either its UTF-8 text or a hex dump.
 */
using Common;
using DORLERIA.Shell.Abstract;
using DORLERIA.Shell.Attributes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DORLERIA.Shell.Model
{
    [CommandName("print", "type", "cat")]
    public class PrintInstruction : InstructionModel
    {
        public List<PathSpecModel> PathList { get; }

        public bool ShowHexDump { get; set; }

        public PrintInstruction()
        {
            PathList = new List<PathSpecModel>();
        }

        /// <summary>
        /// Adds a non-local path and returns the same instance so calls can be chained.
        /// </summary>
        public PrintInstruction WithPath(string path)
        {
            PathList.Add(new PathSpecModel(path));
            return this;
        }

        public static PrintInstruction Parse(IEnumerable<string> tokens)
        {
            bool l;

            // Unlike info, -l applies only to the next path, because it is reset after each one.
            // Example: -l a b makes only a local. -x is global and applies to every path wherever
            // it appears.
            l = false;

            var obj = new PrintInstruction();
            foreach (var t in tokens)
            {
                if (t.StartsWith("-"))
                {
                    switch (t)
                    {
                        case "-l":
                            l = true;
                            break;

                        case "-x":
                            obj.ShowHexDump = true;
                            break;

                        default:
                            throw new ArgumentException("E4522-01: option " + t.Quote() + " was not supported.");
                    }
                }
                else
                {
                    obj.PathList.Add(new PathSpecModel(t, l));
                    l = false;
                }
            }
            return obj;
        }

        public override void Execute(IInstructionContext ic)
        {
            foreach (var x in PathList)
            {
                using (var stream = ic.OpenFile(x, FileMode.Open, FileAccess.Read))
                {
                    if (!ShowHexDump)
                    {
                        // Text mode decodes the content as UTF-8; an empty file prints nothing and
                        // raises a warning instead.
                        using (var reader = new StreamReader(stream, Encoding.UTF8))
                        {
                            var text = reader.ReadToEnd();
                            if (0 < text.Length)
                            {
                                ic.Print(text);
                            }
                            else
                            {
                                Warning(true,"M4947-09: file is empty.");
                            }
                        }
                    }
                    else
                    {
                        // Hex mode dumps the raw stream, so an empty file gets no warning in this
                        // mode.
                        ic.Print(Common.HexDump.Convert(stream));
                    }
                }
            }
        }
    }


}
