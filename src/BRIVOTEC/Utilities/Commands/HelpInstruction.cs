namespace BRIVOTEC.Utilities.Commands;

using System.Threading.Tasks;
using BRIVOTEC.Utilities.Abstract;

/// <summary>
/// Prints topical help.
/// </summary>
[AdapterCommand("help", "?")]
internal class HelpInstruction : Instruction
{
    /// <summary>
    /// Help topic
    /// </summary>
    public string Topic { get; set; }

    /// <summary>
    /// Parse
    /// </summary>
    /// <param name="arguments"></param>
    /// <returns></returns>
    public static HelpInstruction Parse(string[] arguments)
    {
        var result = new HelpInstruction();

        if (arguments.Length > 1)
        {
            // Only the first argument after the command is used as the topic; further ones are
            // ignored, and a missing topic stays null.
            result.Topic = arguments[1];
        }

        return result;
    }

    /// <inheritdoc cref="Instruction.ExecuteOverride"/>
    protected override Task ExecuteOverride()
    {
        PrintHelpTopic(this.Topic);
        // The work is synchronous, so a completed task is returned.
        return Task.FromResult(0);
    }
} 
