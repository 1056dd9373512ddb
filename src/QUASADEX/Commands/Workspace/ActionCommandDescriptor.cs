using System.Collections.Generic;
using QUASADEX.Language.Syntax;

namespace QUASADEX.Commands.Workspace
{
    /// <summary>
    /// Describes an action of the workspace: the command text it runs, its type, the parameters
    /// given with it, and how it is shown (header, icon, menu path, presentation).
    /// </summary>
    public class ActionCommandDescriptor
    {
        public string Identifier;

        public string Type;

        public string Text;

        public object Header;

        public object Description;

        public string Icon;

        public List<KeyValuePairSyntax> Parameters;

        public string[] MenuPath;

        public ActionCommandPresentation Presentation;
    }
}
