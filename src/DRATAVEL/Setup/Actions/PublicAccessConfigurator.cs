/*
 * Grants read, write and attach permission on the repository to the user names listed in
 * P.PublicAccess, using one grant instruction run in a fresh instruction context. The step
 * connects without opening a credential and throws E5004-23 when the connection does not succeed.
 */
#region -- using --

using System.Threading.Tasks;

using DORLERIA.Repositories.Data;
using DORLERIA.Shell;
using DORLERIA.Shell.Abstract;
using DORLERIA.Shell.Model;

using DRATAVEL.Configuration;
using DRATAVEL.Data;
using DRATAVEL.Setup.Abstract;

#endregion

namespace DRATAVEL.Setup.Actions
{
    internal class PublicAccessConfigurator : ConfiguratorAction
    {
        protected override async Task ExecuteOverride()
        {
            DORLERIAShellProgram shell = this.Configurator.Shell;

            RepositorySessionStatus
            rstatus = await this.Configurator.RepositoryConnect(tryOpenCredential: false);
            if (rstatus.IsConnected)
            {
                using (IInstructionContextHolder ic = shell.CreateInstructionContext())
                {
                    var instruction =
                    new RepositoryControlInstruction()
                    {
                        Action = "grant",
                    };
                    // Names are separated by semicolons, e.g. "u1;u2" adds two user names to the
                    // one grant.
                    instruction.UserNames.AddRange(P.PublicAccess.Split(';'));
                    instruction.Permissions.Add(PermissionLevel.Read);
                    instruction.Permissions.Add(PermissionLevel.Write);
                    instruction.Permissions.Add(PermissionLevel.Attach);
                    instruction.Repository = this.Repository;

                    await instruction.ExecuteAsync(ic);
                    Trace(Verbose,"M5004-24: public access configuration applied.");
                }
            }
            else
            {
                throw new System.ApplicationException("E5004-23: repository not connected.");
            }
        }

    }
}
