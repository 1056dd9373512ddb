/*
 * Lists certificate classes, with unspecified as the zero default value.
 */
namespace Security.Interfaces
{
	public enum ECICertificateClass
	{
		unspecified,
		device,
		primary
	}
}
