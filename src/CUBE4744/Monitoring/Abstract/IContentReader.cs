/*
 * Contract for reading named content into a caller's stream, with its content type exposed.
 */
using System.Threading.Tasks;
using System.IO;

namespace CUBE4744.Monitoring.Abstract
{
	public interface IContentReader
	{
		string ContentType { get; }
		Task Read(Stream destination);
	}
}
