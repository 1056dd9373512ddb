using QUASADEX.Commands.Namespace;
using QUASADEX.Language.Syntax;
using Common;

namespace QUASADEX.Commands.Publication
	{
    /// <summary>
    /// Represents the global publication resolver root context.
    /// </summary>
    [SyntaxSpecification]
    public class PublicationAnchor : Anchor
        {
        #region Public Constructors

        /// <summary>
        /// Needed by the syntax machinery, since the anchor has no arguments.
        /// </summary>
        public PublicationAnchor()
            {
            }

        #endregion Public Constructors
        }
    }
