/*
 * Defines the shared type filter that InformationRecordCollection applies when it reads results
 * from its current catalog record.
 */
using Common;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identity.Elements;
using QUASADEX.Commands.Publication;
using QUASADEX.Commands.Publication.Elements;
using QUASADEX.Commands.Security.Credentials;
using QUASADEX.Extensions;
using QUASADEX.Identity.Information;
using System;
using QUASADEX.Commands.Mail;
using QUASADEX.Commands.Mail.Elements;

namespace QUASADEX.Identity.Information
{
    /// <summary>
    /// The filter is a static readonly field built once from seven element types. A new information
    /// element type has to be listed there, or ReadResults will leave it out.
    /// </summary>
    internal class InformationFiltering
    {
        /// <summary>
        /// Only these element types count as information; ReadResults drops every other item of a
        /// descriptor.
        /// </summary>
        public static readonly Predicate IsInformationPublicationElement = PredicateFactory.ClassTypes(
            typeof(TitleElement),
            typeof(NaturalLocationElement),
            typeof(DescriptionElement),
            typeof(MailRelaySettingsElement),
            typeof(CredentialContentElement),
            typeof(IdentityDescriptionElement),
            typeof(PresenceElement)
            );
    }
}
