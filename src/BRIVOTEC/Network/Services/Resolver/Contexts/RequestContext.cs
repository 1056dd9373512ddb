using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Common;
using BRIVOTEC.Network.Services.Resolver.Abstract;
using BRIVOTEC.Network.Logical.Messages;
using BRIVOTEC.Security;

namespace BRIVOTEC.Network.Services.Resolver.Contexts
{
	internal class RequestContext : ResolverContainerContext
	{
		private readonly Lazy<NetworkStatusMessage> _response;

		public IEnumerable<ElementContext> Elements
		{
			get { return Items.OfType<ElementContext>(); }
		}

		public bool HasElements
		{
			get { return 0 < Items.Count; }
		}

		/// <summary>
		/// The NetworkStatusMessage that this context references to.
		/// </summary>
		public NetworkStatusMessage Request
		{
			get;
		}

		/// <summary>
		/// The final response.
		/// </summary>
		public NetworkStatusMessage Response
		{
			// analysis disable once InconsistentlySynchronizedField
			get { return _response.Value; }
		}

		public RequestContext(NetworkStatusMessage request, IEnumerable<ElementContext> elements) : base(null)
		{
			Request = request;

			// Marked completed at once; overall completion then depends only on the element
			// contexts added below.
			IsContextCompleted = true;
			// Elements are re-parented to this context so their completion propagates here and
			// their Hop reads this request.
			Items.AddRange(elements.Select(e => e.WithParent(this)));

			_response = new Lazy<NetworkStatusMessage>(ValidateResponse, LazyThreadSafetyMode.PublicationOnly);
		}

		/// <summary>
		/// Request contexts cannot have child contexts.
		/// </summary>
		public override void AddChildContext(ResolverContext other)
		{
			// Children are fixed at construction; adding later would bypass the completion set up
			// above.
			throw new InvalidOperationException();
		}

		/// <summary>
		/// Validates the response message on first request.
		/// </summary>
		private NetworkStatusMessage ValidateResponse()
		{
			// Throws until all elements are complete; because the value is lazy, a failed read is
			// not cached as a success.
			if (IsCompleted == false)
			{
				throw new InvalidOperationException("E4045-17: request context is not completed.");
			}

			// generic fields of NetworkStatusMessage object
			NetworkStatusMessage response = new()
			{
				Sender = Request.Recipient,
				// the recipient is the sender of the original request
				Recipient = Request.Sender,
				Timestamp = TimestampFactory.GetNextTimestamp(),
				// the RequestTimestamp field is the timestamp of the request that this response refers to
				RequestTimestamp = Request.Timestamp,
				// collect all responses from the element contexts
				Contents = Elements.Select(e => e.Response).Cast<object>().ToList()
			};
			return response;
		}
	}
}
