/*
 * Lists the workspace family as a flat type set. It covers action menu and command presentation
 * types, visual constraints, property renderings, workspace and address book commands with their
 * results, logical path elements, stereotypes, action intents and attribute origins. GetTypes is
 * an iterator, so each call yields a fresh lazy sequence in written order, unlike the array-backed
 * task and trust sets. Types are named through the using directives, so a new using that declares
 * one of these names makes the reference ambiguous and stops compilation.
 */
namespace QUASADEX.Configuration.CommandTypeSets {
    using System;
    using System.Collections.Generic;
    using Common;
    using QUASADEX.Commands.Namespace.Results;
    using QUASADEX.Commands.Presentation;
    using QUASADEX.Commands.Workspace;
    using QUASADEX.Commands.Workspace.Actions;
    using QUASADEX.Commands.Workspace.Conditions;
    using QUASADEX.Commands.Workspace.Renderings;
    using QUASADEX.Commands.Workspace.Results;
    using QUASADEX.StereoTypes;
    using QUASADEX.StereoTypes.AddressBook;
    using QUASADEX.StereoTypes.Mail;
    using QUASADEX.StereoTypes.Workspace;

    [GeneratorIgnore]
    public class WorkspaceCommandTypeSet: ITypeSet {
        public IEnumerable<Type> GetTypes() {
            // Action menu types come first; blank lines between groups only aid reading and do not
            // change the sequence.
            yield return typeof(ActionCommandPresentation);
            yield return typeof(ActionCommandDescriptor);
            yield return typeof(ActionMenuSeparator);
            yield return typeof(ActionMenuCommandList);

            // Visual constraint types and their collection, followed by the property renderings
            // listed below.
            yield return typeof(VisualConstraint);
            yield return typeof(RowVisualConstraint);
            yield return typeof(ChildVisualConstraint);
            yield return typeof(ForSelectVisualConstraint);
            yield return typeof(MinimalRepresentationVisualConstraint);
            yield return typeof(VisualConstraintCollection);
            yield return typeof(ContentOnlyVisualConstraint);
            yield return typeof(LogicalPathVisualConstraint);
            yield return typeof(FilesOnlyVisualConstraint);
            yield return typeof(BrowserVisualConstraint);
            // Property renderings come from the Renderings namespace imported above; a name clash
            // there would make these references ambiguous.
            yield return typeof(WorkspaceItemPropertyRendering);
            yield return typeof(FileTimePropertyRendering);
            yield return typeof(FileSizePropertyRendering);
            yield return typeof(ChangeTimePropertyRendering);
            yield return typeof(CreateTimePropertyRendering);
            yield return typeof(AuthorPropertyRendering);

            // WorkspaceCommand is yielded ahead of the specific workspace commands that follow.
            yield return typeof(WorkspaceCommand);

            yield return typeof(WorkspaceContactLookupCommand);
            yield return typeof(WorkspaceQueryRenderingCommand);
            yield return typeof(WorkspaceQueryActionsCommand);
            yield return typeof(WorkspaceQueryTreeCommand);
            yield return typeof(WorkspaceStatusCommand);
            
            yield return typeof(WorkspaceDeleteCommand);

            // Element register, read and remove commands and the manager-get command are yielded
            // together.
            yield return typeof(WorkspaceElementRegisterCommand);
            yield return typeof(WorkspaceElementReadCommand);
            yield return typeof(WorkspaceElementRemoveCommand);
            yield return typeof(WorkspaceManagerGetCommand);

            yield return typeof(WorkspaceItemRendering);

            // Action descriptors and menu action descriptors each come paired with their
            // collection type.
            yield return typeof(WorkspaceActionDescriptor);
            yield return typeof(WorkspaceActionCollection);
            yield return typeof(WorkspaceMenuActionDescriptor);
            yield return typeof(WorkspaceMenuActionCollection);

            yield return typeof(WorkspaceControlRendering);
            yield return typeof(WorkspaceRenderingCollection);

            yield return typeof(HtmlItemRendering);

            // The node result and its collection come from the Workspace.Results namespace.
            yield return typeof(WorkspaceNodeResult);
            yield return typeof(WorkspaceNodeCollection);


            // address book:
            yield return typeof(AddressBookCollection);
            // Address book results are yielded ahead of the address book commands further down.
            yield return typeof(AddressBookEntryHeader);
            yield return typeof(AddressBookResult);
            yield return typeof(AddressBookResultCollection);
            yield return typeof(AddressBookAddResult);
            yield return typeof(AddressBookNameResult);

            // Workspace acquire and status commands are yielded alongside the address book
            // commands.
            yield return typeof(WorkspaceAcquireCommand);
            yield return typeof(WorkspaceStatusCommand);
            yield return typeof(AddressBookAddCommand);
            yield return typeof(AddressBookLookupCommand);
            yield return typeof(AddressBookListCommand);
            yield return typeof(AddressBookAcquireCommand);

            // logical path resolution

            yield return typeof(NamespaceItemPathElement);
            yield return typeof(NamespaceItemTopHeader);
            yield return typeof(NamespaceLogicalPathRendering);
            yield return typeof(WorkspaceURICollection);
            // Stereotypes from the StereoTypes, Workspace, AddressBook and Mail namespaces are
            // yielded together.
            yield return typeof(NamespaceObjectStereoType);
            yield return typeof(FileStereoType);
            yield return typeof(DirectoryStereoType);
            yield return typeof(ContactManagerStereoType);
            yield return typeof(WorkspaceConversationManagerStereoType);
            yield return typeof(WorkspacePasswordManagerStereoType);
            yield return typeof(WorkspaceUrlApplicationStereoType);
            yield return typeof(WorkspaceNamespaceStereoType);
            yield return typeof(AddressBookEntryStereoType);
            yield return typeof(MailBoxEntryStereoType);

            // The only condition type in this set.
            yield return typeof(WorkspaceItemHasSelectableItemsCondition);

            // Workspace action intent types, one per kind of action placement that their names
            // list.
            yield return typeof(WorkspaceActionIntent);
            yield return typeof(WorkspaceDefaultActionIntent);
            yield return typeof(WorkspaceHeaderActionIntent);
            yield return typeof(WorkspaceDeleteActionIntent);
            yield return typeof(WorkspaceContextMenuActionIntent);
            yield return typeof(WorkspaceSelectionActionIntent);
            yield return typeof(WorkspaceMainMenuActionIntent);

            // The address book name collection, followed by attribute origin types.
            yield return typeof(AddressBookNameCollection);
            yield return typeof(AttributeOrigin);
            yield return typeof(WorkspaceAttributeOrigin);
            yield return typeof(OwnerAttributeOrigin);
            yield return typeof(MetaDataAttributeOrigin);

            // The delete result is the last type yielded; the sequence ends here.
            yield return typeof(WorkspaceDeleteResult);
        }
    }
}
