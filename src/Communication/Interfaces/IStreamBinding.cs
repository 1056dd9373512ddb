/*
 * Writes a source stream into the bound target; PUT passes the request body.
 */
using System.IO;

namespace Communication.Interfaces
{
	public interface IStreamBinding
	{
		void Write(Stream stream);
	}
}
