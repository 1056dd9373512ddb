namespace QUASADEX.Extensions
{
	using QUASADEX.Commands.Cube.Report;

	/// <summary>
	/// Provides extensions for cube node incident codes.
	/// </summary>
	public static class CubeNodeIncidentCodeExtensions
	{
		/// <summary>
		/// Indicates that the specified code means that a
		/// defect occurred.
		/// </summary>
		/// <param name="code">The code to classify.</param>
		/// <returns><b>True</b> if the code means a defect, <b>false</b> otherwise.</returns>
		public static bool IsDefect(this CubeNodeIncidentCode code)
		{
			// Only codes from 200 to 299 count as non-defects, since integer division by 100 gives
			// 2 only in that range. For example, 204 is not a defect and 404 is.
			return (int)code / 100 != 2;
		}
	}
}
