/*
 * Starts the simulator of the contingent named in the request and finishes only when that start
 * task ends. A contingent that returns no simulator makes Run throw, and the web handler turns
 * that into an error item in its JSON response.
 */
using System;
using System.Threading.Tasks;
using Common;
using BRIVOTEC.Consensus.Client.Operations;
using DRATAVEL.Serialization;
using CUBE4744.Monitoring.Abstract;
using CUBE4744.Monitoring.Data;
using BRIVOTEC.Contingent;
using static CUBE4744.Monitoring.Operations.SimulatorStart;

namespace CUBE4744.Monitoring.Operations
{
    internal class SimulatorStart : ViewerOperation
    {
        protected override async Task Run()
        {
            IContingentEntry entry = CUBE4744ContingentManager.Instance.OpenContingent(this.Request.ContingentName);
            IContingentSimulator simulator = await entry.GetSimulatorAsync();

            if (simulator != null)
            {
                await simulator.Start();
            }
            else throw new NotSupportedException("E4778-15: CUBE contingent " + entry.ContingentName.Quote() + " does not support simulation.");
        }
    }
}
