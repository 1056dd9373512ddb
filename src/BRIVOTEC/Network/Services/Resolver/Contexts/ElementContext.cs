using System;
using System.Collections.Generic;
using System.Linq;
using BRIVOTEC.Network.Exceptions;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Services.Resolver.Abstract;
using BRIVOTEC.Network.Logical.Messages;
using Common;

namespace BRIVOTEC.Network.Services.Resolver.Contexts
{
	internal class ElementContext : ResolverContainerContext
	{
		private readonly Lazy<ServiceResolverElement> _response;
		private readonly Lazy<int> _hop;

		public List<ServiceEndpointDescriptor> Endpoints
		{
			get; set;
		}

		/// <summary>
		/// Gets the hop count of the parent request.
		/// </summary>
		public int Hop
		{
			get { return _hop.Value; }
		}

		/// <summary>
		/// The original element of the incoming service resolution request.
		/// </summary>
		public ServiceResolverElement Request
		{
			get;
		}

		/// <summary>
		/// The service resolver response element.
		/// </summary>
		public ServiceResolverElement Response
		{
			// analysis disable once InconsistentlySynchronizedField
			get { return _response.Value; }
		}

		/// <summary>
		/// Gets or sets the response status code.
		/// </summary>
		public ServiceResolverStatusCode Status
		{
			get; set;
		}

		public bool WasModified
		{
			get; set;
		}

		/// <param name="request"></param>
		public ElementContext(ServiceResolverElement request) : base(null)
		{
			Request = request ?? throw new ArgumentNullException(nameof(request));

			// Both values are built on first read, so Endpoints, Status and Error must be final
			// before Response or Hop is accessed; later changes are not reflected.
			_response			= new Lazy<ServiceResolverElement>(ValidateResponse);
			_hop				= new Lazy<int>(ValidateHop);
		}

		/// <summary>
		/// Adds a response endpoint descriptor to the final response of the element.
		/// </summary>
		/// <param name="sre"></param>
		public void AddResponse(ServiceResolverElement sre)
		{
			// Null or empty endpoint lists are ignored, so Endpoints stays null until some
			// response carries at least one descriptor.
			if (0 < sre.Endpoints?.Count)
			{
				Endpoints = Endpoints ?? new List<ServiceEndpointDescriptor>();
				Endpoints.AddRange(sre.Endpoints);
			}
		}

		/// <summary>
		/// Generates the service resolver response.
		/// </summary>
		private ServiceResolverElement ValidateResponse()
		{
			// create response
			ServiceResolverElement response = new()
			{
				Action			= Request.Action,
				ServiceName		= Request.ServiceName,
				MaximumDepth	= Request.MaximumDepth,
				Endpoints =		Endpoints
			};

			// make sure error codes bind to error messages and vice versa
			if (Error != null)
			{
				// An error with a Successful status is mapped to an error code, so a response
				// never reports success together with an error message.
				if (Status == ServiceResolverStatusCode.Successful)
				{
					response.StatusCode = Error is ServiceNameException
						? ServiceResolverStatusCode.InvalidServiceName
						: ServiceResolverStatusCode.UnspecifiedError;
				}
				else
				{
					response.StatusCode = Status;
				}
				response.ErrorMessage = Error.ToSummaryString();
			}
			else
			{
				// A lookup that gathered no endpoints reports ServiceNotFound even when Status
				// says otherwise; other actions keep Status.
				if ((response.Endpoints?.Count ?? 0) == 0 && Request.Action == ServiceResolverAction.Lookup)
				{
					response.StatusCode = ServiceResolverStatusCode.ServiceNotFound;
				}
				else
				{
					response.StatusCode = Status;
				}
			}

			return response;
		}

		private int ValidateHop()
		{
			// Falls back to int.MaxValue when the parent is not a RequestContext or carries no
			// request.
			return (Parent as RequestContext)?.Request?.Hop ?? int.MaxValue;
		}
	}
}
