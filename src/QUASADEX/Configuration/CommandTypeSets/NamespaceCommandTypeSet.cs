/*
 * Lists the namespace command layer's types as an ITypeSet. They include record-set paging and
 * filter parameters, anchors, temporary file system specifiers, locators, path filters, stream
 * open modes, transforms, the namespace commands, sharing results and statuses, result
 * collections, navigator results and combine elements. GetTypes is an iterator that replays the
 * same sequence on every enumeration. Some entries come from other command areas, such as
 * conversation results, a console command and logging dump commands, and BinaryIdentifier is
 * yielded here as well as in MinimalCommandTypeSet and PublicationBasicTypeSet.
 */
using System;
using System.Collections.Generic;

using Common;

using QUASADEX.Commands;
using QUASADEX.Commands.Conversation.Results;
using QUASADEX.Commands.Database;
using QUASADEX.Commands.Database.Parameters;
using QUASADEX.Commands.Namespace;
using QUASADEX.Commands.Namespace.Abstract;
using QUASADEX.Commands.Namespace.Anchors;
using QUASADEX.Commands.Namespace.Conditions;
using QUASADEX.Commands.Namespace.Filters;
using QUASADEX.Commands.Namespace.Locators;
using QUASADEX.Commands.Namespace.Parameters;
using QUASADEX.Commands.Namespace.Results;
using QUASADEX.Commands.Namespace.Transforms;
using QUASADEX.Commands.Presentation;
using QUASADEX.Commands.Security.Results;
using QUASADEX.Commands.Workspace;
using QUASADEX.Language.Syntax;
using QUASADEX.StereoTypes;
using QUASADEX.StereoTypes.Templates;

using QUASADEX.Commands.Platform;

namespace QUASADEX.Configuration.CommandTypeSets
{
    public  class NamespaceCommandTypeSet : ITypeSet {
        public IEnumerable<Type> GetTypes() {
            // The paging and filtering parameters for record sets come from the database parameter
            // namespace.
            yield return typeof(RecordSetPaginationParameters);
            yield return typeof(RecordSetFilterArgument);
            yield return typeof(RecordSetFilteringParameters);
            yield return typeof(AccessControlChangeResult);

            // BinaryIdentifier is yielded by other type sets too, so a combined enumeration of
            // several sets can contain it more than once.
            yield return typeof(BinaryIdentifier);
            yield return typeof(ObjectState);

            // Anchor is yielded before the static, personalized, workspace and dynamic anchor
            // types.
            yield return typeof(Anchor);

            yield return typeof(StaticAnchor);
            yield return typeof(AnchorPersonalized);
            yield return typeof(WorkspaceAnchor);
            yield return typeof(DynamicAnchor);
            // Temporary file system specifiers: a general one, followed by the local, storage and
            // volatile storage variants.
            yield return typeof(TemporaryFileSystemSpecifier);
            yield return typeof(LocalTemporaryFileSystemSpecifier);
            yield return typeof(StorageTemporaryFileSystemSpecifier);
            yield return typeof(VolatileStorageFileSystemSpecifier);
            yield return typeof(KeyValuePairSyntax);
            yield return typeof(ActionCommandPresentation);
            yield return typeof(ActionCommandDescriptor);
            yield return typeof(NamespaceTemplateStereoType);
            yield return typeof(AddressBookNamespaceTemplate);
            yield return typeof(NamespaceContentAction);
            yield return typeof(ViewKind);
            yield return typeof(NamespaceTransform);
            yield return typeof(NamespacePathSpecifier);
            // NamespaceLocator is followed by eight more specific locator types.
            yield return typeof(NamespaceLocator);
            yield return typeof(NamespaceLocalLocator);
            yield return typeof(NamespaceCubeLocator);
            yield return typeof(NamespaceFileLocator);
            yield return typeof(NamespaceTemporaryLocator);
            yield return typeof(NamespaceConfigurationLocator);
            yield return typeof(NamespacePlatformLocator);
            yield return typeof(NamespaceParentLocator);
            yield return typeof(NamespaceDorleriaLocator);
            // Path filters come first, then the stream open modes for read and write, then the
            // broker binding and two transforms.
            yield return typeof(NamespaceFilter);
            yield return typeof(NamespacePathFilter);
            yield return typeof(NamespaceExcludePathFilter);
            yield return typeof(NamespaceIncludePathFilter);
            yield return typeof(StreamOpenMode);
            yield return typeof(StreamOpenReadMode);
            yield return typeof(StreamOpenWriteMode);
            yield return typeof(NamespaceBrokerBinding);
            yield return typeof(NamespaceArchiveTransform);
            yield return typeof(NamespaceFilterTransform);
            yield return typeof(NamespaceWriteResult);
            // NamespaceCommand heads the namespace commands, which cover directory, file, open,
            // copy, rename, move, delete, compare, consolidate, broker, transform, content,
            // checksum, set-root and manager operations.
            yield return typeof(NamespaceCommand);
            yield return typeof(NamespaceDirectoryCreateCommand);
            yield return typeof(NamespaceDirectoryListCommand);
            yield return typeof(NamespaceFileInfoCommand);
            yield return typeof(NamespaceFilePrintCommand);
            yield return typeof(NamespaceFileWriteCommand);
            yield return typeof(NamespaceFileReadCommand);
            yield return typeof(NamespaceOpenCommand);
            yield return typeof(NamespaceCopyCommand);
            yield return typeof(NamespaceRenameCommand);
            yield return typeof(NamespaceMoveCommand);
            yield return typeof(NamespaceDeleteCommand);
            yield return typeof(NamespaceCompareCommand);
            yield return typeof(NamespaceConsolidateCommand);
            yield return typeof(NamespaceBrokerInstallCommand);
            yield return typeof(NamespaceBrokerBindCommand);
            yield return typeof(NamespaceBrokerCreateCommand);
            yield return typeof(NamespaceTransformCommand);
            yield return typeof(NamespaceContentCommand);
            yield return typeof(NamespaceChecksumCommand);
            yield return typeof(NamespaceDirectorySetRootCommand);
            yield return typeof(NamespaceManagerGetCommand);

            // The status, snapshot, anchor status and history read commands are grouped after the
            // file and directory operations.
            yield return typeof(NamespaceStatusCommand);
            yield return typeof(NamespaceSnapshotCommand);
            yield return typeof(NamespaceAnchorStatusCommand);
            yield return typeof(NamespaceHistoryReadCommand);

            // The conversation write and invite results come from the conversation results
            // namespace. They are yielded together with the namespace sharing and participant
            // statuses and their collections.
            yield return typeof(ConversationWriteResult);
            yield return typeof(ConversationInviteResult);
            yield return typeof(NamespaceSharingStatus);
            yield return typeof(NamespaceSharingStatusCollection);
            yield return typeof(NamespaceShareResult);
            yield return typeof(NamespaceParticipantStatus);
            yield return typeof(NamespaceParticipantStatusCollection);

            yield return typeof(NamespaceShareCommand);
            yield return typeof(NamespaceMountCommand);

            yield return typeof(NamespaceResultItem);
            yield return typeof(NamespaceResultCollection);

            yield return typeof(NamespaceChecksumResult);

            yield return typeof(NamespaceContainerResult);
            yield return typeof(NamespaceContainerCollection);

            yield return typeof(NamespaceContentResult);
            yield return typeof(NavigatorResultItem);
            yield return typeof(NavigatorResultPath);

            // Given with its full namespace because QUASADEX.Commands.Console is not among this
            // file's usings.
            yield return typeof(QUASADEX.Commands.Console.ConsoleNavigateCommand);

            // Combine elements for files, directories, copies and includes, followed by
            // CombineTransform.
            yield return typeof(CombineElement);
            yield return typeof(CombineFileElement);
            yield return typeof(CombineDirectoryElement);
            yield return typeof(CombineCopyElement);
            yield return typeof(CombineIncludeElement);
            yield return typeof(CombineTransform);
            // PlatformNamespaceOpenCommand comes from QUASADEX.Commands.Platform but is not in
            // PlatformCommandTypeSet's array; among these sets it is yielded only here.
            yield return typeof(PlatformNamespaceOpenCommand);

            // HexDumpCommand, DecodeCommand and BerDumpCommand sit in the logging command
            // namespace, yet they are yielded here and not by LoggingCommandTypeSet. They are
            // written with full namespaces because QUASADEX.Commands.Logging is not imported.
            yield return typeof(QUASADEX.Commands.Logging.HexDumpCommand);
            yield return typeof(QUASADEX.Commands.Logging.DecodeCommand);
            yield return typeof(NamespaceCanShareCondition);
            yield return typeof(NamespaceVisibleCondition);
            yield return typeof(QUASADEX.Commands.Logging.BerDumpCommand);
        }
    }
}
