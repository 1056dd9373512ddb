/*
 * Defines the identity command set as a composite, and beside it the set of identity locator types
 * it draws on. IdentityCommandTypeSet names two member sets, the locator set and
 * BasicCommandTypeSet. It lists its own identity and domain types in GetAdditionalTypes and leaves
 * the combining to CompositeTypeSetHelper.GetAllTypes. IdentityLocatorTypeSet is a plain ITypeSet
 * backed by a static array.
 */
using System;
using System.Collections.Generic;

using Common;

using QUASADEX.Commands;
using QUASADEX.Commands.Deployment;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identity.Results;
using QUASADEX.Commands.Identity.Locators;
using QUASADEX.Commands.Identity.Elements;
using QUASADEX.Commands.Mail.Elements;
using QUASADEX.Commands.Security;
using QUASADEX.Commands.Publication;
using QUASADEX.Commands.Publication.Elements;
using QUASADEX.Interfaces;

namespace QUASADEX.Configuration.CommandTypeSets
{
    [GeneratorIgnore]
    public class IdentityCommandTypeSet : ICompositeTypeSet
    {
        /// <summary>
        /// Creates both member sets anew on each enumeration. IdentityLocatorTypeSet is the class
        /// defined below in this file.
        /// </summary>
        public IEnumerable<ITypeSet> GetTypeSets()
        {
            yield return new IdentityLocatorTypeSet();
            yield return new BasicCommandTypeSet();
        }

        /// <summary>
        /// Delegates to CompositeTypeSetHelper with this instance, the same route
        /// CommonCommandTypeSet takes, so both composites are combined the same way.
        /// </summary>
        public IEnumerable<Type> GetTypes() => CompositeTypeSetHelper.GetAllTypes(this);

        /// <summary>
        /// The types this composite adds itself, in order: references, specifiers, search argument
        /// and conditions, status and key results, domain results, information elements and
        /// results, then the commands. IdentityLocatorCollection is listed here rather than in
        /// IdentityLocatorTypeSet.
        /// </summary>
        public IEnumerable<Type> GetAdditionalTypes()
        {
            yield return typeof(IIdentityReference);
            yield return typeof(KeyIdentifier);
            yield return typeof(NetworkEndPointDescriptor);
            yield return typeof(PublicationDescriptor);
            yield return typeof(IdentitySearchArgument);
            yield return typeof(IdentitySpecifier);
            yield return typeof(IdentityReferenceCollection);
            yield return typeof(PresenceElement);
            yield return typeof(PublicationSpecifier);
            yield return typeof(IdentityCondition);
            yield return typeof(IdentityIsGoodForTraffic);
            yield return typeof(IdentityLocatorCollection);
            yield return typeof(IdentityStatusResult);
            yield return typeof(IdentityStatusResultCollection);
            yield return typeof(IdentityKeyResult);
            yield return typeof(IdentityKeyResultCollection);
            yield return typeof(DomainStatusResult);
            yield return typeof(DomainStatusResultCollection);
            yield return typeof(IdentityInformationResult);
            yield return typeof(MailRelaySettingsOrigin);
            yield return typeof(MailRelaySettingsElement);
            yield return typeof(IdentityInformationElement);
            yield return typeof(IdentityDisplayNameElement);
            yield return typeof(IdentityDescriptionElement);
            yield return typeof(IdentityInformationCollection);
            yield return typeof(IdentityInformationEntryResult);
            // The commands start here. The identity commands come first, the domain commands begin
            // at DomainStatusCommand, and IdentityRegisterCommand and IdentityInquiryCommand are
            // appended last.
            yield return typeof(IdentityCommand);
            yield return typeof(IdentityOpenCommand);
            yield return typeof(IdentityReferenceCreateCommand);
            yield return typeof(IdentityStatusCommand);
            yield return typeof(IdentitySelectCommand);
            yield return typeof(IdentityLookupCommand);
            yield return typeof(IdentityListCommand);
            yield return typeof(IdentityResolveCommand);
            yield return typeof(IdentityPublishCommand);
            yield return typeof(IdentityRevokeCommand);
            yield return typeof(IdentityRevokeCommand);
            yield return typeof(IdentityValidateCommand);
            yield return typeof(IdentityAcquireCommand);
            yield return typeof(IdentityServiceInquiryCommand);
            yield return typeof(IdentityQualifyCommand);
            yield return typeof(IdentityCredentialCreateCommand);
            yield return typeof(IdentitySetDefaultCommand);
            yield return typeof(IdentityGetDefaultCommand);
            yield return typeof(DomainStatusCommand);
            yield return typeof(DomainListCommand);
            yield return typeof(DomainManifestResolveCommand);
            yield return typeof(DomainManifestLoadCommand);
            yield return typeof(DomainServiceInquiryCommand);
            yield return typeof(DomainAcquireCommand);
            yield return typeof(DomainStrategyCommand);
            yield return typeof(IdentityRegisterCommand);
            yield return typeof(IdentityInquiryCommand);
        }
    }

    /// <summary>
    /// A plain ITypeSet whose eleven locator types live in one static array shared by every call.
    /// IdentityCommandTypeSet reaches them by yielding a new instance of this class.
    /// </summary>
    public class IdentityLocatorTypeSet : ITypeSet
    {
        public IEnumerable<Type> GetTypes() => _types;

        /// <summary>
        /// Initialized once with the class. C# allows the trailing comma after the last entry, so a
        /// new entry can be appended without editing the line before it.
        /// </summary>
        static readonly Type[] _types = new Type[]
        {
            typeof(IdentityLocator),
            typeof(CollectionIdentityLocator),
            typeof(CubeIdentityLocator),
            typeof(DeviceIdentityLocator),
            typeof(HostedIdentityLocator),
            typeof(KeyIdentifierIdentityLocator),
            typeof(LocalIdentityLocator),
            typeof(ManagerIdentityLocator),
            typeof(RemoteIdentityLocator),
            typeof(SessionOwnerIdentityLocator),
            typeof(TemporaryIdentityLocator),
        };
    }
}
