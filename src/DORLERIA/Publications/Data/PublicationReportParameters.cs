/*
 * Arguments for IPublicationManager.Report. GetReportParameters fills every field except
 * References from a manifest, and takes Actor from a security context.
 */
using DORLERIA.Manifest;
using System;
using System.Collections.Generic;

namespace DORLERIA.Publications.Data
{
    public class PublicationReportParameters
    {
        public string Actor;

        public string Author;

        public ManifestKind ManifestKind;

        public string DisplayName;

        public string Description;

        public DateTime Timestamp;

        public List<PublicationResult> PublicationResults;

        public List<PublicationReference> References;
    }
}
