/*
 * Binds a path, split into segments by PathBuilder.Parse, to a namespace given as a translated
 * asset or as a command that yields a namespace. The grammar sets the path through SetPath before
 * the '=' and the namespace after it. Code can use the two-argument constructor instead.
 */
using System.Linq;

using QUASADEX;
using QUASADEX.Language;
using QUASADEX.Language.Abstract;
using QUASADEX.RuntimeTypes;
using QUASADEX.Commands.Namespace.Abstract;

using Common;

namespace QUASADEX.Commands.Namespace.Parameters
{
	/// <summary>
	/// The path string must come before '=', and exactly one namespace form follows it.
	/// </summary>
	[SyntaxSpecification(@"
        general-string . SetPath($) .
        '=' 
        (
            asset . Namespace = Translate($) .
        |
            ICommandWithNamespaceResult . Namespace = $ .
        )
    ")]
	/*****************************************************************************************/
	public class NamespaceBrokerBinding
	{
		/*****************************************************************************************/
		public string[] Path;
		public object Namespace;

		public bool Hidden;
		
		/*****************************************************************************************/
		public NamespaceBrokerBinding()
		{}

		/*****************************************************************************************/
		public NamespaceBrokerBinding(object n, string path = null)
		{
			Namespace = n;

			// Without a path argument, Path stays null rather than becoming an empty array.
			if (path != null)
			{
				// Stores the parsed segments as an array, in the order Parse returns them.
				Path = (PathBuilder.Parse(path)).ToArray();
			}
		}

		/*****************************************************************************************/
		private void SetPath(string path)
		{
			// Same parsing as the constructor, reached from the grammar's general-string clause.
			Path = (PathBuilder.Parse(path)).ToArray();
		}
	}
}
