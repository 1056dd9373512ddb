/*
 * Declares conversions for workspaces: resolving workspace objects, items, identities, action
 * intents and visual constraints from arguments. It reads menu action descriptors and language
 * attributes from XML, extracts menu actions from a descriptor, and builds a control rendering for
 * a record set.
 */
using System;

using QUASADEX.Commands;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Namespace;
using QUASADEX.Commands.Presentation;
using QUASADEX.Commands.Workspace;
using QUASADEX.Commands.Workspace.Actions;
using QUASADEX.Commands.Workspace.Renderings;
using QUASADEX.Commands.Database;

using DORLERIA;

using QUASADEX.StereoTypes.Workspace;
using System.Xml;
using System.Collections.Generic;

namespace QUASADEX.Interfaces.Converter
{
    [Common.ObjectFactoryAttribute]
    public interface IWorkspaceConverter
    {
        /// <summary>
        /// usedefault defaults to true when omitted.
        /// </summary>
        IWorkspaceObject ConvertToWorkspace(IExecutionContext ec, object argument, bool usedefault = true);

        Object ResolveWorkspaceIdentity(IExecutionContext ec, IdentitySearchArgument argument);

        object ConvertToWorkspaceItem(IExecutionContext ec, object argument, bool nothrow = false);

        WorkspaceActionIntent ConvertToActionIntent(IExecutionContext ec, object argument);

        VisualConstraint ConvertToVisualConstraint(IExecutionContext ec, object argument);

        /// <summary>
        /// The condition predicate is optional and defaults to null.
        /// </summary>
        IEnumerable<WorkspaceActionDescriptor> ExtractMenuActions(WorkspaceActionDescriptor descriptor, Func<WorkspaceActionDescriptor, bool> condition = null);

        IWorkspaceItem GetWorkspaceItem(object argument);

        /// <summary>
        /// menupath is a params array, so callers may pass any number of path segments after the
        /// XmlReader, including none.
        /// </summary>
        WorkspaceMenuActionDescriptor ReadDescriptor(XmlReader reader, params string[] menupath);

        String ToDebugString(WorkspaceActionCollection ac);

        string ReadLanguageAttribute(XmlReader reader);

        WorkspaceControlRendering CreateWorkspaceControlRendering(IExecutionTarget target, RecordSetDescriptor descriptor);
    }
}
