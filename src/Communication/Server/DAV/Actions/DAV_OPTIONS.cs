/*
 * Answers OPTIONS with the DAV compliance header and an Allow list of registered methods.
 */
using Communication.Server.DAV.Factory;
using Common;

namespace Communication.Server.DAV.Actions
{
    internal class DAV_OPTIONS : DAVAction
    {
        public DAV_OPTIONS(DAVContext davc)
            : base(davc) {}

        public override void Execute()
        {
            this.Response.Headers.Add("DAV", "1,2");
            // Reads the static selector table, so the list holds exactly the registered methods in
            // their stored form, joined with commas.
            this.Response.Headers.Add("Allow", DAVActionSelector.GetSupportedActions().ToSeparatorList(","));
        }
    }
}
