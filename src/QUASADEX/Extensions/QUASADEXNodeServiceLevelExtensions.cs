namespace QUASADEX.Extensions
{
	using QUASADEX.Interfaces;
	using QUASADEX.Interfaces.Converter;

	/// <summary>
	/// Provides extensions for <see cref="Cube.Interface.Certificates.NodeServiceLevel"/>.
	/// </summary>
	public static class QUASADEXNodeServiceLevelExtensions
	{
		/// <summary>
		/// Converts a SLM service level to the corresponding <see cref="ObjectState"/> type.
		/// </summary>
		/// <param name="level">The service level to convert.</param>
		/// <returns>The object state that corresponds to the specified service level.</returns>
		public static ObjectState GetObjectState(this Cube.Interface.Certificates.NodeServiceLevel level)
		{
			// A new converter is created through the object factory on every call, and the mapping
			// itself lives in that converter.
			return Common.ObjectFactory.CreateInstance<ICubeConverter>().ConvertServiceLevelToObjectState(level);
		}
	}
}
