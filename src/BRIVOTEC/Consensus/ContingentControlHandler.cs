/*
 * Answers a relay control message with a response message and fills that response's body on a
 * background task. The request body is read as a control request header, and its action selects
 * the work. The only handled action writes a statistics summary computed from the node. Any
 * failure, including a missing or unknown action, is written to the same body as a control
 * response header carrying the error message. The body is flushed on both paths, so the caller may
 * hold the output message before its body is written.
 */
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Serialization;
using BRIVOTEC.Consensus.Statistics;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Physical;
using DRATAVEL.Network.Abstract;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Common;

namespace BRIVOTEC.Consensus
{
    internal class ContingentControlHandler
        : Common.Stateful.StatefulObject
    {
        public NetworkConsensusNode Node { get; }

        public ContingentControlHandler(NetworkConsensusNode node)
        {
            Node = node;
        }

        /// <summary>
        /// Because this is an iterator, nothing here runs, and no task starts, until the caller
        /// begins enumerating the result.
        /// </summary>
        public IEnumerable<BRIVOTEC.Network.Message> ReceiveMessage(IFunctionCallContext context, RelayMessage input)
        {
            var output = Factory.MessageFactory.CreateResponse(input);

            var response = new ControlResponseHeader();

            // Started without awaiting, so the response is yielded at once while Process writes
            // into its body concurrently.
            Task.Factory.StartNew(() => Process(context, input, output));

            yield return output;
        }

        private void Process(
            IFunctionCallContext context,
            RelayMessage input,
            RelayMessage output)
        {
            try
            {
                // A body that deserializes to some other frame type becomes null through the as
                // cast and is rejected below.
                var request = ControlFrameSerializer.Deserialize(input.Body) as ControlRequestHeader;

                if (request != null)
                {
                    switch (request.Action)
                    {
                        case "consensus-statistics":
                            ContingentStatisticsFromUrn(output.Body);
                            break;
                        // The null case comes before default so that a missing action is reported
                        // as required rather than as unsupported.
                        case null:
                            throw new NotSupportedException($"E4784-06: CCCI control action required.");
                        default:
                            throw new NotSupportedException($"E4772-07: CCCI control action {request.Action.Quote()} was not supported.");
                    }
                }
                else
                {
                    throw new NotSupportedException($"E4772-06: CCCI control request expected.");
                }

                Trace(false, $"M4772-14: CUBE contingent CONTROL processing completed {output.Body.TotalBytesSent} bytes.");
            }
            catch (Exception e)
            {
                var e1 = e.PruneToSignificant();

                Warning(true, $"W4784-10: CUBE contingent CONTROL failed: {e1.Message}", e1);

                var response = new ControlResponseHeader();

                response.ErrorMessage = e1.Message;

                // If the statistics path failed after writing part of its output, this error
                // header follows those bytes in the body.
                ControlFrameSerializer.Serialize(output.Body, response);
            }

            output.Body.Flush();
        }

        /// <summary>
        /// Writes two frames in order: a control response header with content type
        /// "statistics-summary", then the summary itself, which a reader must consume in that
        /// order.
        /// </summary>
        private void ContingentStatisticsFromUrn(Stream output)
        {
            StatisticsSummary summary = null;

            var response = new ControlResponseHeader();

            summary = StatisticsComputer.ComputeStatistics(Node);

            // A null summary would throw here and be reported through the catch in Process.
            Trace(false, $"M4772-09: CCCI statistics found {summary.Buckets.Length} bucket(s):", summary.ToDebugString());

            response.ContentType = "statistics-summary";

            ControlFrameSerializer.Serialize(output, response);

            StatisticsSummarySerializer.Serialize(output, summary);
        }
    }
}
