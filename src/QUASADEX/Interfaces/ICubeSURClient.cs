using System.Collections.Generic;

using System.IO;


using QUASADEX.Commands;
using QUASADEX.Commands.Cube;
using QUASADEX.Commands.Publication;

using Cube.Interface;

using QUASADEX.Interfaces;


namespace QUASADEX.Interfaces
{
    /// <summary>
    /// This acts as a client to a CSUR (Cube Storage and Utilization Reporting)
    /// The client can execute client inquiries/reporting abilities without challenge
    /// but is not authorized to act as an SUR service on the contingent the client belongs,
    /// nor other contingents.
    /// </summary>
    public interface ICubeSURClient : IHandle, IObjectWithExecutionTarget
    {
        #region Members

        bool IsConnected { get; }

        /// <summary>
        /// Returns the end points known for the named contingent.
        /// </summary>
        IEnumerable<ServiceLocator>
        GetContingentEndPoints(string contingent);

        CubeSURJoinResult JoinContingent(CubeSURJoinParameters parameters);

        /// <summary>
        /// The returned stream carries the response to the report.
        /// </summary>
        Stream SubmitReport(CubeSURReportParameters parameters, params object[] items);

        CubeSURUtilizationResult UtilizationInquiry(CubeSURUtilizationQuery query);

        void SetPolicyGeneration(CubeSURPolicyGenerationSet argument);

        #endregion

    }

}
