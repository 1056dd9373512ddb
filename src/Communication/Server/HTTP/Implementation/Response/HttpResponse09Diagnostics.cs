/*
 * Logs each response header as it is built: the full header text or a status-only line when
 * headers or I/O tracing is on, otherwise a one-line summary of status, method, remote address,
 * client application and version, request duration and path.
 */
namespace Communication.Server.HTTP.Implementation.Response
{
    using System;
    using Common;
    using Diagnostics;
    using Abstract;

    public abstract class HttpResponse09Diagnostics : HttpResponse05Output
    {
        //= Context Processing

        protected override void TraceHeader(string header)
        {
            // DisableTrace on the context turns off every form of header logging.
            if (!this.Context.DisableTrace)
            {
                // Full Trace

                if (this.ShowHeaders || this.ShowIO)
                {
                    // With only I/O tracing on, this logs the connection ID and status without the
                    // header text.
                    ILogMessageTemplate message = Log.CreateDebug().WithHeader("M4645-15: [{0,5}] {1}", this.Context.ID, this.Status);

                    if (this.ShowHeaders)
                    {
                        message.AddData(header);
                    }
                    message.Submit();
                }

                // Summary Trace

                else if (this.ShowSummary)
                {
                    HttpLocalRequest request = this.Request;

                    ILogMessageTemplate message = null;
                    if (request != null)
                    {
                        // Duration is formatted in seconds with three decimals, for example 0.042.
                        message = Log.CreateDebug()
                            .WithHeader("[{0,5}] {1} {2,-16} {3,16} {4,-30} {5,8} {6,12} {7}",
                                this.Context.ID,
                                this.StatusCode,
                                request.HttpMethod,
                                request.ServerVariables["REMOTE_ADDR"],
                                request.UAQ?.Application,
                                request.UAQ?.Version,
                                request.Duration.Elapsed.TotalSeconds.ToString("0.000"),
                                request.FilePath);
                    }
                    else
                    {
                        message = Log.CreateWarning().WithHeader($"R3153-05: HTTP response request not available.");
                    }
                    message.Submit();
                }
            }
        }
    }
}
