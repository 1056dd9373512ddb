using System;
using System.Linq;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Logical.Messages;
using Common;

namespace BRIVOTEC.Network.Services.Resolver.Abstract
{
	internal abstract class ForwardContext : ResolverContext
	{
		private Lazy<NetworkStatusMessage> _request;

		/// <summary>
		/// The request of this context ensure that repeated calls return the same object.
		/// </summary>
		public NetworkStatusMessage RequestMessage
		{
			get { return _request.Value; }
		}

		/// <summary>
		/// A string that serves as a transaction identifier.
		/// </summary>
		public string TransactionKey
		{
			// Combines sender and timestamp ticks; it stays stable because RequestMessage is
			// created only once.
			get { return RequestMessage.Sender?.ToString() + ":" + RequestMessage.Timestamp.Ticks.ToString(); }
		}

		/// <summary>
		/// Creates a new instance of the <see cref="ForwardContext"/> class.
		/// </summary>
		/// <param name="parent"></param>
		public ForwardContext(ResolverContext parent) : base(parent)
		{
			InvalidateRequest();
		}

		/// <summary>
		/// Invalidates lazy-initialized properties.
		/// </summary>
		private void InvalidateRequest()
		{
			// The request is built lazily so subclass fields set in their constructors exist
			// before CreateRequest runs.
			_request = new Lazy<NetworkStatusMessage>(CreateRequest);
		}

		protected virtual NetworkStatusMessage CreateRequest()
		{
			NetworkStatusMessage request = new()
			{
				Timestamp = UniqueTimeSource.GetUniqueTime()
			};

			return request;
		}

		public virtual void ApplyResponse(NetworkStatusMessage response)
		{
			Exception error = null;

			try
			{
				// A null Contents throws here and is logged as a failure like any other error.
				ServiceResolverElement sre = response.Contents.OfType<ServiceResolverElement>().FirstOrDefault();

				if (sre == null)
				{
					throw new ApplicationException("E5098-01: service resolver element missing.");
				}
				// A lookup that the remote resolver answers with ServiceNotFound is a valid answer,
				// not a failed forward.
				if (sre.StatusCode != ServiceResolverStatusCode.Successful && sre.StatusCode != ServiceResolverStatusCode.ServiceNotFound)
				{
					throw new ApplicationException("E5098-02: service resolver action not successful (" + sre.StatusCode.ToString() + ").");
				}
			}
			catch (Exception e)
			{
				// The error is logged and the context completes with it recorded as its Error.
				error = error ?? e;
			}
			finally
			{
				if (Verbose || (error != null))
				{
					Log.Create(error == null ? LogSeverity.Information : LogSeverity.Warning).
						WithHeader("[" + ToString().PadRight(30) + "] R4034-11: service-resolver forwarding response " + (error == null ? "successful" : "failed") + ":").
						WithFormattedData(response).
						Submit();
				}
			}
			// Runs on success and failure alike, so a bad reply never leaves the parent waiting.
			SetComplete(error);
		}

		public void SetFailed(Exception error)
		{
			SetComplete(error);
		}
	}
}
