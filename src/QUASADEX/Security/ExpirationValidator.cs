using System;
using System.Linq;
using QUASADEX.Commands.Publication;
using QUASADEX.Commands.Publication.Elements;
using QUASADEX.Interfaces;

namespace QUASADEX.Security
{
	/// <summary>
	/// Reads the time a publication expires from its expiration elements: the end time of the last
	/// element of the requested kind (no kind: an element without kind). A publication that holds
	/// no such element does not expire.
	/// </summary>
	public class ExpirationValidator : IExpirationValidator
	{
		public DateTime GetExpirationTime(IExecutionContext ec, object argument, string kind = null)
		{
			var items = argument switch
			{
				IReadOnlyPublicationRecord pr => pr.Items,
				PublicationDescriptor pd => pd.Items,
				null => throw new ArgumentNullException(nameof(argument)),
				_ => throw new ArgumentException("E2390-30: expiration of [" + argument + "] cannot be determined.")
			};

			var element = items.OfType<ExpirationElement>()
				.LastOrDefault(e => String.Equals(e.Kind, kind, StringComparison.OrdinalIgnoreCase));

			return element?.EndTime ?? DateTime.MaxValue;
		}
	}
}
