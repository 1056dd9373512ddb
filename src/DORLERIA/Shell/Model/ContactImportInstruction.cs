/*
 * Implements the contact-import command, which registers a security context with the workspace
 * service.
 */
using DORLERIA.Security.Data;
using DORLERIA.Shell.Abstract;
using DORLERIA.Shell.Attributes;
using Common;
using Security.Context;

namespace DORLERIA.Shell.Model;

[CommandName("contact-import")]
public class ContactImportInstruction : InstructionModelAsync
{
    public ISecurityContext User { get; set; }

    /// <summary>
    /// The tokens are ignored, so User must be assigned by the caller before execution.
    /// </summary>
    public static ContactImportInstruction Parse(IEnumerable<string> tokens)
    {
        return new ContactImportInstruction();
    }

    public override async Task ExecuteAsync(IInstructionContext ic)
    {
        // When User is null, the command completes without doing anything.
        if (User != null)
        {
            await this.RegisterUser(ic, User);
        }
    }

    Task RegisterUser(IInstructionContext ic, ISecurityContext security)
    {
        return ic.Collections.GetService<IWorkspace>().Register(security);
    }
}
