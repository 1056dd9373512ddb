/*
 * FragmentSize starts at 512 * 1024, that is 524288, per instance.
 */
namespace QUASADEX.Interfaces.Storage
{
	public class FragmentationSettings
	{
		public int FragmentSize = DefaultFragmentationLimit;

		public static int DefaultFragmentationLimit => 512 * 1024;
	}
}
