/*
 * Runs the argument as a command on the execution target, passing null as the second argument; a
 * null result is logged as a warning but still returned, so callers must handle null.
 */
using Common;
using QUASADEX.Interfaces;

namespace QUASADEX.Converter.Rules
{
    /// <summary>
    /// The command-execute rule.
    /// </summary>
    public class CommandExecuteRule : ConversionRule
    {
        #region methods
        protected override object OnApply(IExecutionContext ec, object argument)
        {
            object result = ec.Target.Execute(argument, null);

            if (result == null)
            {
                Log.Warning("{0}", "W2555-10: command [" + argument + "] returned null result.");
            }

            return result;
        }
        #endregion
    }
}
