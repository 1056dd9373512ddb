using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;

using Common;

using DRATAVEL.Converters;
using DRATAVEL.Data;
using DRATAVEL.Diagnostics;
using DRATAVEL.Exceptions;
using DRATAVEL.Exceptions.Abstract;
using DRATAVEL.Network.Abstract;
using DRATAVEL.Network.Services;

namespace DRATAVEL.Network
{
    /// <summary>
    /// The repository functions behind the web API tasks and the CUBE.NET nodes. Each runs for
    /// the caller of the call context: it checks the caller's permission, then works on the
    /// context's database and local stream repository.
    /// </summary>
    public static class CUBEFunctionDriver
    {
        public const string AccessControlContentType = "cube/acl-4937-05";
        public const string PublisherContentType = "cube/people-4981";
        public const string GroupCertificateContentType = "quasadex/gmc-4537-09";
        public const string VoucherContentType = "cube/topup-4959";

        private static bool ShowVerbose => ClassTrace.IsTraceEnabled(typeof(DRATAVELFunctionTraceFlag));

        // *****************************************************************************
        // ***     Content                                                           ***
        // *****************************************************************************
        #region Content

        /// <summary>
        /// Stores the content, registers it, and applies the requested retention; a given content
        /// key must match the content.
        /// </summary>
        public static async Task<PutResponse> Put(IFunctionCallContext fcc, PutRequest request)
        {
            CheckAccess(fcc, PermissionLevel.Write);

            var installed = await fcc.LSR.InstallStreamAsync(request.Content);
            var contentkey = installed.StreamKey;
            var expected = request.Parameters?.ContentKey;

            if (expected != null && !expected.SequenceEqual(contentkey))
            {
                throw new ArgumentException("E4264-31: CUBE method PUT content key mismatch.");
            }

            long length;
            using (var stored = fcc.LSR.ReadFile(contentkey))
            {
                length = stored.Length;
            }

            fcc.DA.ContentReport(contentkey, ContentEventCode.Installed, length, installed.ContainerURI ?? fcc.LSR.PhysicalLocation);

            var retention = request.Parameters?.Retention;
            if (retention?.Count > 0)
            {
                fcc.DA.Retain(new RetentionRequest
                {
                    Action = RetentionAction.StampPolicy,
                    Affected = new StreamKeySet().WithStreamKey(contentkey),
                    Parameters = retention,
                });
            }

            Trace(ShowVerbose, "M4264-32: CUBE PUT " + contentkey.To20String() + " (" + length + " bytes).");

            return new PutResponse { ContentKey = contentkey, ContentLength = length };
        }

        /// <summary>
        /// Opens the content; a missing content throws FileNotFoundException.
        /// </summary>
        public static Stream Get(IFunctionCallContext fcc, GetRequest request)
        {
            CheckAccess(fcc, PermissionLevel.Read);

            var contentkey = request.Parameters?.ContentKey ?? throw new ArgumentException("E4264-33: CUBE method GET content key required.");

            if (!fcc.LSR.Head(contentkey))
            {
                throw new FileNotFoundException("E4264-34: CUBE content " + contentkey.To20String() + " not found.");
            }

            return fcc.LSR.ReadFile(contentkey);
        }

        public static HeadResponse Head(IFunctionCallContext fcc, HeadParameters p)
        {
            CheckAccess(fcc, PermissionLevel.Read);

            return new HeadResponse { Exists = fcc.LSR.Head(p.ContentKey) };
        }

        /// <summary>
        /// Answers for the one key of Parameters, or with the existing keys of KeysToCheck.
        /// </summary>
        public static HeadResponse Head(IFunctionCallContext fcc, HeadRequest request)
        {
            if (request.KeysToCheck == null)
            {
                return Head(fcc, request.Parameters);
            }

            CheckAccess(fcc, PermissionLevel.Read);

            var existing = new StreamKeySet { StreamKeys = new List<byte[]>() };
            foreach (var key in request.KeysToCheck.StreamKeys ?? new List<byte[]>())
            {
                if (fcc.LSR.Head(key))
                {
                    existing.StreamKeys.Add(key);
                }
            }

            return new HeadResponse { KeysExisting = existing };
        }

        public static DeleteResponse Delete(IFunctionCallContext fcc, DeleteRequest request)
        {
            CheckAccess(fcc, PermissionLevel.Write);

            return fcc.DA.Delete(request);
        }

        #endregion

        // *****************************************************************************
        // ***     Attachments                                                       ***
        // *****************************************************************************
        #region Attachments

        /// <summary>
        /// Writes each attachment; one whose signature fails or that the database refuses gets an
        /// unsuccessful result with the error, the others are written.
        /// </summary>
        public static AttachResponse Attach(IFunctionCallContext fcc, AttachRequest request)
        {
            CheckAccess(fcc, PermissionLevel.Attach);

            var response = new AttachResponse { AnchorKey = request.AnchorKey, Results = new List<AttachResult>() };
            var validator = new HostSignatureValidator();

            foreach (var p in request.Parameters ?? new List<AttachParameters>())
            {
                AttachResult result;

                var sigstat = (p.Signature != null) ? validator.VerifyAttachmentSignature(fcc, request.AnchorKey, p, p.Signature) : null;

                if (sigstat?.Error != null)
                {
                    result = Unsuccessful(p, sigstat.Error, (sigstat.Error is AttachmentAccessException) ? ErrorStatusCode.AccessDenied : ErrorStatusCode.BadSignature);
                }
                else
                {
                    try
                    {
                        result = fcc.DA.Attach(request.AnchorKey, p, sigstat);
                    }
                    catch (CubeException ex)
                    {
                        result = Unsuccessful(p, ex, ex.Code);
                    }
                }

                response.Results.Add(result);
            }

            return response;
        }

        private static AttachResult Unsuccessful(AttachParameters p, Exception error, ErrorStatusCode code) => new AttachResult
        {
            ContentKey = p.ContentKey,
            ContentType = p.ContentType,
            ContentIndex = p.Index,
            Disposition = AttachDisposition.Unsuccessful,
            ErrorCode = code,
            ErrorMessage = error.ToSummaryString(),
        };

        public static QueryResponse Query(IFunctionCallContext fcc, QueryRequest request)
        {
            CheckAccess(fcc, PermissionLevel.Read);

            return fcc.DA.Query(request.AnchorKey, request.Parameters);
        }

        public static SubscribeResponse Subscribe(IFunctionCallContext fcc, SubscribeRequest request)
        {
            CheckAccess(fcc, PermissionLevel.Read);

            return fcc.DA.Subscribe(request);
        }

        #endregion

        // *****************************************************************************
        // ***     Repository                                                        ***
        // *****************************************************************************
        #region Repository

        /// <summary>
        /// Listing and inquiry need read permission, changes need write permission.
        /// </summary>
        public static RetentionResponse Retain(IFunctionCallContext fcc, RetentionRequest request)
        {
            var reading = request.Action == RetentionAction.ListPolicies || request.Action == RetentionAction.Inquiry || request.Action == RetentionAction.StreamListing;

            CheckAccess(fcc, reading ? PermissionLevel.Read : PermissionLevel.Write);

            return fcc.DA.Retain(request);
        }

        /// <summary>
        /// The database's status records, with the caller's name and the repository's services in
        /// its repository record, and the server's software and endpoints.
        /// </summary>
        public static StatusResponse Status(IFunctionCallContext fcc, StatusRequest request)
        {
            var response = fcc.DA.Status(request ?? new StatusRequest());

            response.UPN = fcc.Ticket?.UserName;

            response.Items = response.Items ?? new List<object>();

            foreach (var repository in response.Items.OfType<RepositoryStatus>())
            {
                repository.Services = fcc.DispatcherR?.Services?.ToList();
            }

            var assembly = typeof(CUBEFunctionDriver).Assembly.GetName();

            response.Items.Add(new ServerStatus
            {
                ProductName = assembly.Name,
                SoftwareVersion = assembly.Version.ToString(),
                AcceptsClientCertificates = fcc.Dispatcher?.Server?.RequireClientCertificate == true,
                Timestamp = DateTime.UtcNow,
            });

            foreach (var server in fcc.DispatcherR?.Servers ?? new ICubeRepositoryServer[0])
            {
                response.Items.Add(new RepositoryEndpointInfo { Location = server.Location });
            }

            return response;
        }

        /// <summary>
        /// Hands the document to the service of its content type: access control, group
        /// certificates, vouchers or the publisher.
        /// </summary>
        public static ManifestResponse Manifest(IFunctionCallContext fcc, ManifestRequest request)
        {
            var response = new ManifestResponse { ContentType = request.ContentType };

            switch (request.ContentType)
            {
                case AccessControlContentType:
                    CheckAccess(fcc, PermissionLevel.Administrator);
                    var records = new AccessControlParser().WithSource(request.Content).Records;
                    var results = fcc.DA.Manifest(records);
                    fcc.DispatcherR?.InvalidateAccess(records.Select(r => r.UserName).ToArray());
                    response.Content = AccessControlFormatter.Encode(results);
                    break;

                case GroupCertificateContentType:
                    CUBEGroupManagement.RegisterGroupCertificate(fcc, request.Content);
                    break;

                case VoucherContentType:
                    response.Content = VoucherManifest(fcc, request.Content);
                    break;

                case PublisherContentType:
                    response.Content = CUBEPublisherFunction.AcceptPublisherRequest(fcc, request.Content).Result;
                    break;

                default:
                    throw new NotSupportedException("E4265-27: CUBE manifest content type " + request.ContentType.Quote() + " was not supported.");
            }

            return response;
        }

        /// <summary>
        /// Runs the voucher action the document's root element names, and answers with a
        /// VoucherStatus element that carries the quota figures, or the error in ErrorMessage.
        /// </summary>
        private static byte[] VoucherManifest(IFunctionCallContext fcc, byte[] content)
        {
            var status = new VoucherStatus();

            try
            {
                var query = new XmlDocument();
                using (var stream = new MemoryStream(content))
                {
                    query.Load(stream);
                }

                var root = query.DocumentElement;
                var request = new QuotaRequest
                {
                    Action = (QuotaAction)Enum.Parse(typeof(QuotaAction), root.LocalName),
                    AffectedUserName = root.GetAttribute("UserName"),
                    VoucherCode = root.HasAttribute("VoucherCode") ? root.GetAttribute("VoucherCode") : null,
                    QuotaRequested = root.HasAttribute("Quota") ? long.Parse(root.GetAttribute("Quota")) : 0,
                    CapacityRequested = root.HasAttribute("Capacity") ? long.Parse(root.GetAttribute("Capacity")) : 0,
                };

                // Vouchers are set up by an administrator; any user may redeem or inquire one.
                if (request.Action == QuotaAction.Create || request.Action == QuotaAction.VoucherSetup)
                {
                    CheckAccess(fcc, PermissionLevel.Administrator);
                }

                status = fcc.DA.Quota(request).Items?.OfType<VoucherStatus>().LastOrDefault() ?? status;
            }
            catch (Exception ex)
            {
                status.ErrorMessage = ex.ToSummaryString();
            }

            var answer = new XmlDocument();
            var element = (XmlElement)answer.AppendChild(answer.CreateElement("VoucherStatus"));
            element.SetAttribute("VoucherID", status.VoucherID.ToString());
            element.SetAttribute("QuotaLimit", status.QuotaLimit.ToString());
            element.SetAttribute("CapacityLimit", status.CapacityLimit.ToString());
            element.SetAttribute("QuotaPurchased", status.QuotaPurchased.ToString());
            element.SetAttribute("CapacityPurchased", status.CapacityPurchased.ToString());
            element.SetAttribute("QuotaUsed", status.QuotaUsed.ToString());
            element.SetAttribute("CapacityUsed", status.CapacityUsed.ToString());
            element.SetAttribute("ErrorMessage", status.ErrorMessage ?? "");

            using (var stream = new MemoryStream())
            {
                answer.Save(stream);
                return stream.ToArray();
            }
        }

        #endregion

        // *****************************************************************************
        // ***     Helpers                                                           ***
        // *****************************************************************************
        #region Helpers

        internal static void CheckAccess(IFunctionCallContext fcc, PermissionLevel level)
        {
            if (fcc.DispatcherR != null && !fcc.DispatcherR.CheckAccess(fcc.Ticket, level))
            {
                throw new CubeAccessException("E4265-28: CUBE access " + level + " denied to " + fcc.Ticket?.UserName.Quote() + ".");
            }
        }

        private static void Trace(bool condition, string message, params object[] data)
        {
            if (condition)
            {
                Log.CreateDebug().WithHeader("[{0,-30}] {1}", nameof(CUBEFunctionDriver), message).WithData(data).Submit();
            }
        }

        #endregion
    }
}
