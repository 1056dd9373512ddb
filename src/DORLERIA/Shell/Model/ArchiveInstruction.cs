namespace DORLERIA.Shell.Model;

using System;
using System.Collections.Generic;

using Common;

using Abstract;
using Publications;

/// <summary>
/// Defines a command-line instruction to create an archive.
/// </summary>
public partial class ArchiveInstruction : InstructionModelAsync
{
    public PathSpecModel Output
    {
        get;
        set;
    }
    public List<PathSpecModel> Inputs
    {
        get;
        set;
    }
    /// <summary>
    /// Parses a package (archive) create instruction.
    /// </summary>
    /// <param name="tokens">An ordered list of command line words to parse.</param>
    /// <returns>A new instruction created based upon the arguments provided.</returns>
    /// <exception cref="ArgumentException">If a command option is unrecognized.</exception>
	public static ArchiveInstruction Parse(IEnumerable<string> tokens)
    {
        bool local = false;

        // Parsing is a two-state machine: N reads options, O takes the next word as the output
        // path.
        var P = Params.N;
        var inst = new ArchiveInstruction();

        foreach(var s in tokens)
        {
            switch(P)
            {
                case Params.N:
                    // Words not starting with "-" in state N are input paths and are added to
                    // Inputs here; a preceding "-l" marks the path local, as for the output.
                    if(!s.StartsWith("-"))
                    {
                        (inst.Inputs ??= new List<PathSpecModel>()).Add(new PathSpecModel(s, local));
                        local = default;
                    }
                    else
                    {
                        switch(s)
                        {
                            case "-l":
                                local = true;
                                break;
                            case "-o":
                                P = Params.O;
                                break;
                            default:
                                // Only "-l" and "-o" are accepted; any other option aborts the
                                // whole parse.
                                throw new ArgumentException($"E5050-01: option {s.Quote()} was not supported.");
                        }
                    }
                    break;
                case Params.O:
                    inst.Output = new PathSpecModel(s, local);
                    // The "-l" flag applies only to the next path and is cleared once that path is
                    // consumed.
                    local = default;
                    P = Params.N;
                    break;
            }
        }
        // A trailing "-o" with no following word leaves Output null rather than failing.
        return inst;
    }
}
public partial class ArchiveInstruction
{
    private enum Params { N, O }
}
