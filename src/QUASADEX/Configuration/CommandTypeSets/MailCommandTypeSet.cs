/*
 * Holds two type sets for mail. MailCommandTypeSet is a flat iterator over intents, a stereo type,
 * specifiers, elements, routing, result, router parameter and command types.
 * MailSerializationTypeSet implements ICompositeTypeSet: it exposes three publication sub-sets
 * through GetTypeSets and a short list through GetAdditionalTypes. Its GetTypes passes the
 * instance to CompositeTypeSetHelper.GetAllTypes instead of listing anything itself. Several
 * element types are yielded by both classes.
 */
using System;
using System.Collections.Generic;

using Common;

using QUASADEX.Commands.Identifiers;
using QUASADEX.Commands.Mail;
using QUASADEX.Commands.Mail.Elements;
using QUASADEX.Commands.Mail.Parameters;
using QUASADEX.Commands.Mail.Results;
using QUASADEX.Commands.Mail.Routing;
using QUASADEX.Commands.Mail.Specifiers;
using QUASADEX.Commands.Publication;

using QUASADEX.StereoTypes;
using QUASADEX.StereoTypes.Mail;

namespace QUASADEX.Configuration.CommandTypeSets
{
    public class MailCommandTypeSet : ITypeSet {
        public IEnumerable<Type> GetTypes() {
            // MailIntent comes first, then the four more specific intent types, in the order a
            // caller enumerating this set receives them.
            yield return typeof(MailIntent);
            yield return typeof(MailDraftIntent);
            yield return typeof(MailSendIntent);
            yield return typeof(MailDispatchIntent);
            yield return typeof(MailReadIntent);

            yield return typeof(MailRelayMethodStereoType);


            yield return typeof(MailRelaySettingsOrigin);
            yield return typeof(MailMessageIdentifier);
            yield return typeof(MailRelaySettingsElement);
            yield return typeof(MailRecipientSpecifier);
            yield return typeof(MailParticipantParameters);
            yield return typeof(MtnsMailRecipientSpecifier);
            yield return typeof(SmtpMailRecipientSpecifier);
            yield return typeof(CubeMailRecipientSpecifier);

            // Service specifiers for the mail protocols: an SMTP exchanger and an SMTP relay, then
            // POP3 and IMAP.
            yield return typeof(SmtpExchangerServiceSpecifier);
            yield return typeof(SmtpRelayServiceSpecifier);
            yield return typeof(Pop3ServiceSpecifier);
            yield return typeof(ImapServiceSpecifier);

            yield return typeof(MailParticipantElement);
            yield return typeof(MailRecipientElement);
            yield return typeof(MailSenderElement);
            yield return typeof(MailCcElement);

            yield return typeof(MailBoxSpecifier);

            yield return typeof(MailRoutingRule);
            yield return typeof(MailInteractorSetting);

            yield return typeof(MailMessageProperties);

            yield return typeof(MailMessageAttachmentResult);
            yield return typeof(MailMessageAttachmentCollection);
            yield return typeof(MailMessageRelationResult);
            yield return typeof(MailBoxResultFormat);
            yield return typeof(MailBoxReadResult);
            yield return typeof(MailMessageSendResult);
            yield return typeof(MailBoxMessageCollection);
            yield return typeof(MailBoxMessageResult);
            yield return typeof(MailBoxStatusResult);

            yield return typeof(MailRouterParameter);
            yield return typeof(MailRouterDkimSignerParameter);
            yield return typeof(MailRouterSmtpExchangerParameter);

            yield return typeof(MailCommand);
            yield return typeof(MailMessageSendCommand);
            yield return typeof(MailRouterControlCommand);
            yield return typeof(MailImportCommand);
            yield return typeof(MailResolveCommand);
            yield return typeof(MailBoxOpenCommand);
            yield return typeof(MailBoxStatusCommand);
            yield return typeof(MailBoxReadCommand);
            yield return typeof(MailBoxGetCommand);
            // PublicationSpecifier comes from QUASADEX.Commands.Publication, not from a mail
            // namespace, yet it is yielded here among the mail commands.
            yield return typeof(PublicationSpecifier);
            yield return typeof(MailMessageLoadCommand);
            yield return typeof(SmtpMailMessageSendCommand);

        }
    }

    public class MailSerializationTypeSet : ICompositeTypeSet {

        public IEnumerable<Type> GetTypes() {
            // No types are listed here. The whole result comes from
            // CompositeTypeSetHelper.GetAllTypes given this instance, which can reach GetTypeSets
            // and GetAdditionalTypes through ICompositeTypeSet.
            return CompositeTypeSetHelper.GetAllTypes(this);
        }

        /// <summary>
        /// This is an iterator, so each enumeration constructs new instances of the three
        /// publication sub-sets, and none is cached on this object.
        /// </summary>
        public IEnumerable<ITypeSet> GetTypeSets() {
            // Source: PublicationCommandTypeSet
            yield return new PublicationBasicTypeSet();
            yield return new PublicationRoleTypeSet();
            yield return new PublicationElementTypeSet();
        }

        public IEnumerable<Type> GetAdditionalTypes() {

            // Written with its full namespace because QUASADEX.StereoTypes.Trust is not among this
            // file's usings.
            yield return typeof(QUASADEX.StereoTypes.Trust.MailSubmitIntent);

            // These four element types are also yielded by MailCommandTypeSet.
            // RoutedMailRecipientSpecifier, below, is not, though it appears in
            // PublicationCommandTypeSet's additional types.
            yield return typeof(MailParticipantElement);
            yield return typeof(MailRecipientElement);
            yield return typeof(MailSenderElement);
            yield return typeof(MailCcElement);
            yield return typeof(MailAttachmentDescriptor);

            yield return typeof(RoutedMailRecipientSpecifier);

        }
    }
}
