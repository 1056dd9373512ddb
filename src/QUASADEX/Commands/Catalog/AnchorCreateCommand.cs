/*
 * Describes an anchor-creation request whose fields the attached syntax fills: WORKSPACE or SHARED
 * picks a template through the private setters, ON sets Storage, BIND TO appends anchors, and AS
 * sets Actor. No code in this class calls the private methods; only the syntax string names them.
 */
using System.Linq;

namespace QUASADEX.Commands.Catalog
{
    [Common.SyntaxSpecificationAttribute(@"
        {
            WORKSPACE . SetWorkspaceTemplate() .
        |
            SHARED . SetSharedTemplate() .
        |
            ON CatalogSpecifier . Storage = $ .
        |
            BIND TO 
            (
                Anchor . AddBinding($) .
            |
                identifier-with-suffix . AddBinding(Translate($)) .
            )
        |
            AS IdentitySpecifier . Actor = $ .
        }
    ")]
	public class AnchorCreateCommand : QUASADEX.Commands.Catalog.AnchorCommand, QUASADEX.Interfaces.ICommandWithAnchorResult, QUASADEX.Commands.ICommandWithResult, QUASADEX.Commands.ICommandBase
	{
		public object Storage;

		public string WorkspaceID;

		public QUASADEX.Commands.Namespace.Abstract.NamespaceAnchorTemplate Template;

		public object[] BindToAnchors;
        
		public object Actor;

		/// <summary>
		/// If both WORKSPACE and SHARED appear, whichever setter runs last decides Template.
		/// </summary>
		private void SetWorkspaceTemplate()
		{
            this.Template = new QUASADEX.Commands.Namespace.Parameters.WorkspaceAnchorTemplate();
		}

		private void SetSharedTemplate()
		{
            this.Template = new QUASADEX.Commands.Namespace.Parameters.SharedObjectAnchorTemplate();
		}

        /// <summary>
        /// Builds a new array one element longer on each call, so bindings keep their parse order.
        /// A null BindToAnchors starts from an empty array. For example, binding a and then b gives
        /// [a, b].
        /// </summary>
        private void AddBinding(object anchor) => this.BindToAnchors = (this.BindToAnchors ?? new object[0]).Concat<object>(new object[]
            {
                anchor
            }).ToArray<object>();
	}
}
