/*
 * One name and value pair collected by DataContextHandlerFactory.
 */
using DORLERIA;
using Common;

namespace QUASADEX.Commands.Server
{
	public class DataContextSetting
	{
		public string Name;

		public string Value;
	}
}
