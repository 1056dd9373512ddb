/*
 * Builds ActionCommandDescriptor values for UI actions: typed commands with plain text, action
 * links carrying optional parameter and initializer pairs, workspace deletes, model overlays, and
 * a validated-selection string. Most helpers route through Create, which fills Type and Text, or
 * CreateActionLink, which fills Identifier, Header and Text. EncodeInitializer wraps
 * JsonInitializerEncoder and can supply the jsoninit string that CreateActionLink expects.
 */
using System;
using System.Web;
using System.Linq;
using System.Collections.Generic;

using Common;

using QUASADEX.Converter;
using QUASADEX.Commands;
using QUASADEX.Commands.Workspace;
using QUASADEX.Language;
using QUASADEX.Language.Syntax;

namespace QUASADEX.Converter
{
    public static class ActionCommandFactory
    {
        public static ActionCommandDescriptor CreateShowCommandResultJson(string cfsl)
        {
            return Create("show-command-result-json", cfsl);
        }

        public static ActionCommandDescriptor CreateNavigateURI(string uri)
        {
            return Create("navigate-uri", uri);
        }

        public static ActionCommandDescriptor CreateShowOverlay(string modeltypename, string icon = null, string uri = null)
        {
            // The label becomes the action header, with the model type name embedded, e.g. "Task"
            // gives "QUASADEX.R.TaskCommandLabel"; icon and uri are not used.
            string label = "QUASADEX.R." + modeltypename + "CommandLabel";

            // The uri follows the same pattern, so "Task" gives "overlay:model:Task". The label is
            // a string, so CreateActionLink also uses it as the Identifier.
            return CreateActionLink(label, "overlay:model:" + modeltypename);
        }

        /// <summary>
        /// Header and Identifier are left unset here. A null ps leaves Parameters null, but an
        /// empty dictionary gives an empty list, unlike CreateActionLink.
        /// </summary>
        public static ActionCommandDescriptor Create(string type, string text, string icon = null, IDictionary<string, string> ps = null)
        {
            return new ActionCommandDescriptor()
            {
                Type = type,
                Text = text,
                Icon = icon,
                Parameters = ps == null ? null : ConvertParameters(ps).ToList()
            };
        }

        private static IEnumerable<KeyValuePairSyntax> ConvertParameters(IDictionary<string, string> ps)
        {
            // The projection is lazy; Create materializes it once with ToList.
            return ps.Select(e => new KeyValuePairSyntax(e.Key, e.Value));
        }

        public static ActionCommandDescriptor CreateSelect(string uri)
        {
            return Create("select", uri);
        }

        public static ActionCommandDescriptor CreateWorkspaceActionLink(WorkspaceActionIdentifiers id, object content, string uri, string parameter = null, string jsoninit = null)
        {
            // The enum name is used as the identifier, so renaming an enum member changes the
            // identifier sent to the workspace.
            return CreateActionLink(content, uri, parameter, jsoninit, id.ToString());
        }

        public static ActionCommandDescriptor CreateWorkspaceDelete(WorkspaceActionIdentifiers id, string content, string uri)
        {
            // The uri goes into Text and the label into Header. No parameters are attached.
            return new ActionCommandDescriptor()
            {
                Identifier = id.ToString(),
                Type = "action-delete",
                Header = content,
                Text = uri
            };
        }

        public static ActionCommandDescriptor CreateActionLink(object content, string uri, string parameter = null, string jsoninit = null, string identifier = null)
        {
            // The parameter pair is added before the initializer pair when both are given.
            var ps = new List<KeyValuePairSyntax>();

            if (parameter != null)
            {
                ps.Add(new KeyValuePairSyntax("parameter", parameter));
            }

            if (jsoninit != null)
            {
                ps.Add(new KeyValuePairSyntax("initializer", jsoninit));
            }

            // Identifier falls back to content only when content is a string, so non-string
            // content with no identifier leaves it null. Parameters stays null rather than empty
            // when neither optional value is passed.
            return new ActionCommandDescriptor()
            {
                Identifier = identifier ?? content as string,
                Type = "action-link",
                Header = content,
                Text = uri,
                Parameters = ps.Any() ? ps : null,
            };
        }

        public static string EncodeInitializer(object argument)
        {
            return JsonInitializerEncoder.Encode(argument);
        }

        /// <summary>
        /// Selection items are joined with ";", the same separator that follows the uri, so an item
        /// containing ";" cannot be told apart. A null selection is passed straight to
        /// ToSeparatorList.
        /// </summary>
        public static string BuildValidatedSelection(string uri, string[] selection)
        {
            // With uri "a" and items "x" and "y", this yields "quasadex:2347:validated:a;x;y".
            return "quasadex:2347:validated:" + uri + ";" + selection.ToSeparatorList(";");
        }
    }
}
