/*
 * Publishes a subscriber certificate on a separate task. The task loads the certificate data into
 * a principal and refreshes the principal when it is a handle. Unless freshness publication is
 * disabled, it then runs an AuthorityFreshnessSignCommand against the catalog. An
 * AuthorityPublishReport records the outcome and, once it exists, is queued as a ReportEvent. A
 * ProtocolCompleteEvent follows and releases the requester with any error.
 */
namespace QUASADEX.Security.Implementation.AuthorityHandle
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using QUASADEX.Commands;
    using QUASADEX.Commands.Catalog;
    using QUASADEX.Commands.Security;
    using QUASADEX.Commands.Security.Report;
    using QUASADEX.Commands.Security.Results;
    using QUASADEX.Commands.Storage;
    using QUASADEX.Extensions;
    using QUASADEX.Interfaces;
    using global::Security.ECIC.Elements;
    using global::Security;
    using global::Security.ECIC;
    using Security.Implementation;
    using Common;
    using QUASADEX.Diagnostics;
    using global::Security.Extensions;
    using global::Security.Interfaces.Certificates;

    /// <summary>
    /// Defines an intermediate <see cref="AuthorityHandle"/> implementation
    /// supporting a certificate publication feature.
    /// </summary>
    internal abstract class AuthorityHandle07Publish :
      AuthorityHandle06Report
    {
        protected AuthorityHandle07Publish(
          IExecutionTarget et
          )
          : base(et)
        {
        }

        protected override void ProcessPublishCertificate(PublishCertificateEvent e)
        {
            // PublishWork requires that it is not inside event processing, so it is started as a
            // task rather than run inline in this handler.
            var task = new Task(() => PublishWork(e));
            task.Start();
        }

        private void PublishWork(PublishCertificateEvent e)
        {
            Exception error = null;
            ValidateEventProcessing(false);
            ISecurityPrincipal principal;
            // Stays null if LoadCertificate throws. In that case no report is queued, and only the
            // protocol completion carries the error.
            AuthorityPublishReport report = null;
            try
            {
                principal = Identity.LoadCertificate(e.CertData, e.Protocol);
                (principal as IPrincipalHandle)?.Refresh();
                report = new AuthorityPublishReport(principal.Name, principal);
                if (!DisableFreshnessPublication)
                {
                    var signed = PublishFreshness(principal);
                    // Only the first attachment's catalog URI is recorded; with no attachments it
                    // is null.
                    report.CatalogURI = signed.Attachments.FirstOrDefault()?.CatalogURI;
                    report.AddItem(signed);
                }
                else
                    Warning("W2177-05: certificate freshness publication is disabled.");
                report.Severity = LogSeverity.Information;
            }

            catch (Exception exception)
            {
                error = exception;
                // A failure after the report was created, such as during freshness publication,
                // turns the report's severity to Error and attaches the exception.
                if (report != null)
                {
                    report.Severity = LogSeverity.Error;
                    report.AddItem(error);
                }
            }
            finally
            {
                // The report is queued ahead of the completion event for the same request.
                if (report != null)
                    QueueEvent(new ReportEvent(report));
            }
            QueueEvent(new ProtocolCompleteEvent(e, error));
        }

        private AuthorityFreshnessSignResult PublishFreshness(
            ISecurityPrincipal principal
            )
        {
            AuthorityFreshnessSignResult result;
            // Signs a freshness record for the subject with this authority's identity; when
            // Catalog is null a DefaultStorageLocator is used for storage.
            var command = new AuthorityFreshnessSignCommand
            {
                Signer = this.Identity,
                Subject = principal,
                Storage = Catalog ?? new DefaultStorageLocator()
            };
            // ExecuteExtract runs the command on the target and hands back its typed result
            // through result.
            Target.ExecuteExtract(out result, command);

            if (Verbose)
            {
                Log.CreateDebug()
                    .WithHeader($"M2179-06: authority {this.ToString().SQLIDQuote()} freshness {principal.Name.Quote()} published:")
                    .WithData(
                        $"{{\n" +
                        $"Target:      [{Target}]\n" +
                        $"KeyID:       {principal.KeyID.To20String()}\n"  +
                        $"Certificate: {principal.Name}\n" +
                        $"Kind:        {principal.Certificate.GetService<IECICertificate>().GetCertificateClass().ToString()}\n" +
                        $"Catalogs:    ({result.Attachments.Length.ToString()}){result.Attachments.Select(a => a.CatalogURI).ToSeparatorList()}\n" +
                        $"}}")
                    .WithData(principal.Certificate.ToDebugString())
                    .Submit();
            }
            var spriv = principal as IPrincipalHandle;
            // Only principals that are IPrincipalHandle have their freshness invalidated; any
            // other principal is returned unchanged.
            spriv?.InvalidateFreshness();
            return result;
        }
    }
}
