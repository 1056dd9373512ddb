/*
 * Registers a group certificate from its raw bytes. A validator bound to the call context decodes
 * the bytes, and ToSHA256 of the same bytes becomes the evidence. The result is expanded into one
 * member record per signature and assertion pair, and the records go to the context's data access
 * in a single Manifest call.
 */
using System.Linq;

using Common;

using Security.P4536;
using Security.P4536.Data;

using DRATAVEL.Data;
using DRATAVEL.Diagnostics;
using DRATAVEL.Network.Abstract;
using DRATAVEL.Security;
using DRATAVEL.Serialization;

namespace DRATAVEL.Network.Services
{
    /* --------------------------------------------------------------------- */

    internal static class CUBEGroupManagement
    {
        /* ----------------------------------------------------------------- */
        //
        // RegisterGroupCertificate
        //
        /* ----------------------------------------------------------------- */
        public static void RegisterGroupCertificate(IFunctionCallContext fcc, byte[] content)
        {
            var validator = new CubeGroupCertificateValidator(fcc);
            var gmc = validator.DecodeGMC(content);
            var evidence = content.ToSHA256();
            // This is a cross product, not a zip: 2 signatures and 3 assertions give 6 records
            // that all share the same evidence. If either list is empty, no records are made and
            // Manifest gets an empty array.
            var records = gmc.Signatures.SelectMany(s => gmc.Assertions.Select(a => ValidateGroupMemberRecord(gmc, s, a, evidence)));
            // ToArray forces the lazy query here, so every record is built before Manifest runs.
            fcc.DA.Manifest(records.ToArray());
        }

        /* ----------------------------------------------------------------- */
        private static GroupMemberRecord ValidateGroupMemberRecord(GroupCertificateData gmc, GroupCertificateSignature s, GroupCertificateAssertion a, byte[] evidence) => new GroupMemberRecord
        {
            GroupURI = gmc.GroupURI,
            MemberName = a.UserName,
            SignerName = s.Signer.UserName,
            SignerKeyID = s.Signer.KeyIdentifier,
            Evidence = evidence,
            RoleName = a.Role
        };
    }
}
