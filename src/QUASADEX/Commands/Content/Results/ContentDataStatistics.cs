/*
 * Byte statistics for content: byte count, standard deviation, zero fraction, and random and zero
 * flags.
 */
namespace QUASADEX.Commands.Content.Results
{
	[QUASADEX.Attributes.HtmlConverterAttribute("ContentSpecifierToHtmlConverter")]
	public class ContentDataStatistics
	{
		public bool IsRandom;

		public bool IsZero;

		public double StdDev;

		public double ZeroFraction;

		public long NumberOfBytes;
	}
}
