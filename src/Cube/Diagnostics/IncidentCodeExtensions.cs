/*
 * Maps an incident code to the codes it cancels, as a lazily evaluated sequence.
 * IncidentNodeEntry.Add uses it to drop stored opposing reports before storing a new one.
 */
using System.Collections.Generic;

namespace Cube.Diagnostics
{
    /// <summary>
    /// Extension methods for the incident code enumeration.
    /// </summary>
    public static class IncidentCodeExtensions
    {
        /// <summary>
        /// Find codes compensated by this code.
        /// </summary>
        public static IEnumerable<IncidentCode> GetCompensatedIncidents(this IncidentCode code)
        {
            // Most codes come in pairs that cancel each other, such as ConsensusDefect and
            // ConsensusSuccessful. Available and RouteAvailable each cancel two codes.
            switch (code)
            {
                case IncidentCode.Available:
                    yield return IncidentCode.Disconnected;
                    yield return IncidentCode.Defect;
                    break;
                case IncidentCode.RouteAvailable:
                    yield return IncidentCode.Defect;
                    yield return IncidentCode.Unreachable;
                    break;
                case IncidentCode.Unreachable:
                    yield return IncidentCode.RouteAvailable;
                    break;
                // Both loss codes clear only Available. A stored RouteAvailable therefore survives
                // a later Defect, even though RouteAvailable removes Defect.
                case IncidentCode.Disconnected:
                case IncidentCode.Defect:
                    yield return IncidentCode.Available;
                    break;
                case IncidentCode.ConsensusDefect:
                    yield return IncidentCode.ConsensusSuccessful;
                    break;
                case IncidentCode.ConsensusSuccessful:
                    yield return IncidentCode.ConsensusDefect;
                    break;
                case IncidentCode.ServiceFailoverInitiated:
                    yield return IncidentCode.ServiceFailoverCompleted;
                    break;
                case IncidentCode.ServiceFailoverCompleted:
                    yield return IncidentCode.ServiceFailoverInitiated;
                    break;
                // Any other code yields an empty sequence. Adding such a report removes nothing
                // and only replaces an earlier report with the same code.
                default:
                    break;
            }
        }
    }
}
