using Common;
using QUASADEX;

namespace QUASADEX.Commands.Namespace.Anchors
{
	/*****************************************************************************************/
	public abstract class AnchorPersonalized : Anchor
	{
		/*****************************************************************************************/
		public object Identity;
	}
}
