/*
 * Holds one navigation step: its short name, full name and container.
 */
using QUASADEX.Attributes;
using Common;
using QUASADEX;
using QUASADEX.RuntimeTypes;
using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Namespace.Results
{
	public class NavigatorResultItem
	{
		public string Name;
		public string FullName;

		public object Container;
	}
}
