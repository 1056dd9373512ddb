/*
 * Builds the publication command set as an ICompositeTypeSet. It uses the same three sub-sets as
 * MailSerializationTypeSet, plus its own additional types: extension specifiers, location
 * elements, publication and group commands, and the load result. GetTypes defers to
 * CompositeTypeSetHelper.GetAllTypes with this instance.
 */
using System;
using System.Collections.Generic;

using Common;

using QUASADEX.Commands.Identifiers;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Mail;
using QUASADEX.Commands.Mail.Specifiers;
using QUASADEX.Commands.Namespace;
using QUASADEX.Commands.Publication;
using QUASADEX.Commands.Publication.Elements;

using QUASADEX.StereoTypes;

namespace QUASADEX.Configuration.CommandTypeSets
{
    public class PublicationCommandTypeSet : ICompositeTypeSet
    {
        /// <summary>
        /// New sub-set instances are made on each enumeration. The basic and role sets return
        /// static arrays, so for those two only the wrapper objects are new.
        /// </summary>
        public IEnumerable<ITypeSet> GetTypeSets()
        {
            yield return new PublicationBasicTypeSet();
            yield return new PublicationRoleTypeSet();
            yield return new PublicationElementTypeSet();
        }

        public IEnumerable < Type > GetTypes()
        {
            return CompositeTypeSetHelper.GetAllTypes(this);
        }

        /// <summary>
        /// This is an iterator, so each call restarts at PublicationSpecifier and yields the same
        /// fifteen types.
        /// </summary>
        public IEnumerable<Type> GetAdditionalTypes()
        {

            // Extension Types
            yield return typeof(PublicationSpecifier);
            yield return typeof(PublicationAnchor);

            // ===================================================================================================
            // Location Element
            yield return typeof(NaturalLocationElement);
            yield return typeof(GeographicLocationElement);
            yield return typeof(PostalLocationElement);
            yield return typeof(TaxLocationElement);

            // ===================================================================================================
            // Publication Client Interface Commands
            yield return typeof(PublicationCreateCommand);
            yield return typeof(PublicationExportCommand);
            yield return typeof(PublicationLoadCommand);
            // MailRecipientSpecifier is already in PublicationBasicTypeSet, one of the sub-sets
            // above, so it is reachable through both GetTypeSets and GetAdditionalTypes.
            yield return typeof(MailRecipientSpecifier);
            yield return typeof(RoutedMailRecipientSpecifier);

            // ===================================================================================================
            // Publication Client Interface Results
            yield return typeof(PublicationLoadResult);

            // The group commands come last, after the load result.
            yield return typeof(GroupCommand);
            yield return typeof(GroupCreateCommand);
            yield return typeof(GroupStatusCommand);
        }
    }
}
