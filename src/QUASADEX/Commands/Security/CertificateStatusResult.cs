/*
 * Status result holding a CertificateStatus, an identity reference and an item list that starts
 * empty, rendered by the named HTML converter.
 */
namespace QUASADEX.Commands.Security;

using System.Collections.Generic;
using Attributes;
using Common;
using Interfaces;
using StereoTypes;

[HtmlConverter("CertificateStatusToHtmlConverter")]
public class CertificateStatusResult
    {
        public CertificateStatus Status;
        public IIdentityReference Reference;
        public List<object> Items = new List<object>();
    }
