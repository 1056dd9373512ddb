/*
 * Contracts for a content transformation that reads one stream and writes another asynchronously,
 * looking up named properties through its context.
 */
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using DORLERIA.Publications.Transformations;

using Common;

namespace DORLERIA.Publications
{
	public interface IContentTransformation
	{
		Task Transform(ITransformationContext context, Stream source, Stream destination);
    }

	public interface ITransformationContext
	{
		string GetProperty(string propertyname);
	}
}
