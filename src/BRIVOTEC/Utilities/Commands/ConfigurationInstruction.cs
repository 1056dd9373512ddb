/*
 * Implements the "config" adapter command. It prints the adapter's local network name and public
 * key. When the console context carries a service context, it also prints a dump of that object
 * with its assembly's full name and file location.
 */
using Common;
using BRIVOTEC.Utilities.Abstract;
using System.Threading.Tasks;

namespace BRIVOTEC.Utilities.Commands
{
    using global::BRIVOTEC.Diagnostics;
    using global::BRIVOTEC.Security;


    [AdapterCommand("config")]
    class ConfigurationInstruction : Instruction
    {
        /// <summary>
        /// Ignores its arguments, so the command takes no options.
        /// </summary>
        public static ConfigurationInstruction Parse(string[] arguments)
        {
            return new ConfigurationInstruction();
        }

        protected override Task ExecuteOverride()
        {
            Print("D5168-07: configuration status:\n"+ObjectDebugFormatter.ToDebugString(
                new { Name = Adapter.LocalAddress.NetworkName, Key = Adapter.LocalAddress.PublicKey} ));

            var
                context = base.Context.ServiceContext;

            // The service context may be null, in which case only the adapter section is printed.
            if (context!=null)
            {
                Print("D5168-09: service context ["+ context +"]:\n" + ObjectDebugFormatter.ToDebugString(context) +"\n"+ ObjectDebugFormatter.ToDebugString(new { StrongName = context.GetType().Assembly.GetName().FullName, Location = context.GetType().Assembly.Location }));
            }

            return Task.FromResult(0);
        }
    }
}
