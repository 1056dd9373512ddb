/*
 * Implements the write command. Parse turns the tokens into a target path, an optional append mode
 * and one line of text. Execute then writes that text as UTF-8 to the path through the context's
 * non-local projector. Execute needs FileName set, and Parse sets it once a non-option token
 * appears.
 */
using System.Collections.Generic;
using System.IO;
using DORLERIA.Changes;
using DORLERIA.Shell.Abstract;
using DORLERIA.Shell.Attributes;
using Common;

namespace DORLERIA.Shell.Model
{
    [CommandName("file-write", "write")]
    internal class FileWriteInstruction : InstructionModel
    {
        public string Content { get; set; }

        public PathSpecModel FileName { get; set; }

        public FileMode Mode { get; set; }

        /// <summary>
        /// Mode defaults to Create, so a plain write replaces the file; -a switches it to Append.
        /// </summary>
        public FileWriteInstruction()
        {
            Mode = FileMode.Create;
        }

        public static FileWriteInstruction Parse(IEnumerable<string> tokens)
        {
            // State 0 reads options until the first non-option token, which becomes the file name.
            // State 1 sends every later token into the content, including one that looks like -a.
            // Example: the tokens -a log.txt hello world give Mode Append, FileName log.txt and
            // Content "hello world" plus CRLF.
            var state = 0;
            FileWriteInstruction r;
            var content = new List<string>();
            r = new FileWriteInstruction();

            foreach (var token in tokens)
            {
                switch (state)
                {
                    case 0:
                        switch (token)
                        {
                            case "-a":
                                r.Mode = FileMode.Append;
                                break;
                            default:
                                r.FileName = new PathSpecModel(token);
                                state = 1;
                                break;
                        }
                        break;

                    case 1:
                        content.Add(token);
                        break;
                }
            }
            // Content tokens are rejoined with single spaces, so the original spacing between
            // words is not kept, and a CRLF line end is always added.
            r.Content = content.ToSeparatorList(" ") + "\r\n";
            return r;
        }

        public override void Execute(IInstructionContext ic)
        {
            // GetProjector(false) selects the non-local projector, and the using block disposes
            // the stream right after the single write.
            using (var stream = ic.GetProjector(false).OpenFile(FileName.PathString, Mode, FileAccess.Write))
            {
                stream.Write(Content.ToUTF8());
            }
        }
    }
}
