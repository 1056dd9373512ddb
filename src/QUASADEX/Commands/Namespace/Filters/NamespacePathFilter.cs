using System.Collections.Generic;

using QUASADEX;
using QUASADEX.Language;
using QUASADEX.Language.Abstract;
using QUASADEX.RuntimeTypes;

using QUASADEX.Commands.Database;
using QUASADEX.Commands.Namespace.Abstract;

namespace QUASADEX.Commands.Namespace.Filters
{
	/*****************************************************************************************/
	public abstract class NamespacePathFilter : NamespaceFilter
	{
		/*****************************************************************************************/
		protected void AddElement(object element) { Elements.Add(element); }

		/*****************************************************************************************/
		public List< object> Elements = new List< object>();
	}
}
