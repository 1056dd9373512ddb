/*
 * List settings with filters and paging values; defaults are Skip 0 and Top int.MaxValue
 * (2147483647).
 */
using QUASADEX.Commands.Testing.Filters;
using QUASADEX.Commands.Testing.Abstract;

namespace QUASADEX.Commands.Testing.Parameters
	{
	public class TestListParameters
		{
		public TestFilter [ ] Filters;
		public int Skip = 0;
		public int Top = int.MaxValue;
		}
	}
