/*
 * Resolves synchronously against one server: the configured address or, by default, the first
 * server the platform reports, on port 53 unless another port is set. Transact answers from the
 * shared cache when that is enabled and possible. Otherwise it sends the request over UDP, repeats
 * it over TCP when the reply is truncated, checks the transaction ID and caches the result.
 */
namespace Communication.Client.DNS
{
	using System;
	using System.Linq;
	using System.Net;
	using System.Net.Sockets;
	using System.Security.Cryptography;
	using System.Threading;
	using Common;
	using Communication.Client.DNS.Exceptions;
	using Communication.Client.DNS.Implementation.Resolver;
	using Communication.Interfaces;
	using Communication.Interfaces.DNS;
	using Communication.Interfaces.DNS.Serialization;

	/// -----------------------------------------------------------------------
	/// <summary>
	///   Represents the standard DNS protocol resolver.</summary>
	[IncludeType(typeof(DnsResolverExtensions))]
	public class StandaloneDnsResolver : DnsResolver0Z, IDnsResolver, IDnsResolverIO, IDnsResolverSettings
	{
		private readonly Lazy<IPEndPoint> _serverendpoint;

		// properties ----------------------------------------------------------

		public bool EnableCache { get; set; }
		public IPAddress ServerAddress { get; set; }
		public int ServerPort { get; set; }

		/// <summary>
		/// Recomputed on each access, so changes to ServerAddress or ServerPort take effect on the
		/// next request.
		/// </summary>
		protected override IPEndPoint ServerEndPoint => ValidateServerEndPoint();


		/// -------------------------------------------------------------------
		/// <summary>
		///   Called to initialize instances of the <see cref="StandaloneDnsResolver"/>
		///   class.</summary>
		public StandaloneDnsResolver()
		{
			_serverendpoint = new Lazy<IPEndPoint>(ValidateServerEndPoint);
			EnableCache = true;
		}

		public override string ToString()
		{
			return GetType().Name + "(" + (ServerAddress?.ToString() ?? "default") + ")";
		}

		public override DnsResponse Transact(DnsRequest request)
		{
			DnsResponse response = null;
			// On a cache miss the remote answer is stored. A response saying the name does not
			// exist stores a not-found marker for the question name.
			if (EnableCache == false || TryStatisfyFromCache(request, out response) == false)
			{
				response = TransactRemote(request);
				AddToCache(response);
			}
			return response;
		}

		private IPEndPoint ValidateServerEndPoint()
		{
			IPEndPoint endpoint;
			var addr = ServerAddress ?? GetDefaultServerAddress();
			if (addr == null)
			{
				throw new ArgumentException("E2614-18: DNS server address is not available.");
			}

			// A port of 0 means none was set and becomes 53; any other value is passed to
			// IPEndPoint as given.
			var port = ServerPort == 0 ? 53 : ServerPort;
			endpoint = new IPEndPoint(addr, port);
			return endpoint;
		}

		enum RState
		{
			initial,
			completed,
		}

		private DnsResponse TransactRemote(DnsRequest request)
		{
			DnsResponse result = null;
			DnsMessage message;
			byte[] encoded;
			byte[] rencoded;
			IPEndPoint server = null;
			var tcp = false;

			// The ID is fixed before the loop, so a TCP retry after truncation resends the same ID
			// and the reply check still matches.
			EnsureTransactionID(request);

			var state = RState.initial;
			while (state != RState.completed)
			{
				encoded = new DnsSerializer().SerializeMessage(request);

				// The first round uses UDP; a truncated reply sets tcp, and the loop sends the
				// same request again over TCP.
				rencoded = tcp ? TransactTCP(encoded, out server) : TransactUDP(encoded, out server);

				message = new DnsSerializer().DeserializeMessage(rencoded);
				if (message is DnsResponse res)
				{
					if (res.TransactionID != request.TransactionID)
					{
						throw new ArgumentException("E2614-20: DNS response transaction ID does not match the request.");
					}
					if (res.IsTruncated)
					{
						tcp = true;
					}
					else
					{
						result = res;
						state = RState.completed;
					}
				}
				else
				{
					throw new ArgumentException("E2614-17: DNS response expected, received [" + message + "].");
				}
	
				// Logged after each round, so both a truncated UDP exchange and its TCP retry
				// appear, and the logged state shows whether the loop ends.
				if(Verbose)
                                {
					Log.CreateDebug()
						.WithHeader("M2614-19: DNS <---> client to " + server?.ToString() + " code {0} state [{1}]:", res.Code, state)
						.WithData(Common.HexDump.Convert(encoded, 16))
						.WithData(DnsMessageFormatter.ToDebugString(message))
						.WithData(Common.HexDump.Convert(rencoded, 16))
						.Submit()
						;
				}
			}

			return result;
		}
		private void EnsureTransactionID(DnsRequest request)
		{
			if (request.TransactionID == 0)
			{
				request.TransactionID = NewTransactionID();
			}
		}
		private static ushort NewTransactionID()
		{
			var bytes = new byte[2];
			ushort id;
			using (var rng = RandomNumberGenerator.Create())
			{
				do
				{
					rng.GetBytes(bytes);
					id = (ushort)((bytes[0] << 8) | bytes[1]);
				}
				while (id == 0);
			}
			return id;
		}

		private byte[] TransactUDP(byte[] request, out IPEndPoint server)
		{
			var client = new UdpClient();
			byte[] response = null;
			IPEndPoint remote = null;
			server = ServerEndPoint;
			try
			{
				client.Connect(server);
				// ResponseReceiveTimeout is in seconds, so 7 becomes 7000 ms for the blocking
				// Receive.
				client.Client.ReceiveTimeout = (int)(ResponseReceiveTimeout * 1000);
				client.Send(request, request.Length);
				response = client.Receive(ref remote);
			}
			catch (Exception e)
			{
				// Any failure, including a timeout, is wrapped with the server named in the
				// message, and the finally block closes the socket either way.
				throw new DnsNameResolutionException("E2612-15: DNS resolver " +(server == null ? "(default)" : "[" + server?.ToString() + "]") + " communication error.", e);
			}
			finally
			{
				client.Close();
			}
			return response;
		}

		private byte[] EncodeLength(int length)
		{
			var bytes = new byte[2];
			// Big-endian two-byte length prefix for the message sent over TCP; for example, 300
			// becomes 0x01 0x2C.
			bytes[0] = (byte)(length >> 8);
			bytes[1] = (byte)length;
			return bytes;
		}
		private int DecodeLength(NetworkStream ios)
		{
			var hi = (byte) ios.ReadByte();
			var lo = (byte) ios.ReadByte();
			// Rebuilds the reply length from the two prefix bytes, high byte first.
			return (hi << 8) | lo;
		}
		private byte[] TransactTCP(byte[] request, out IPEndPoint server)
		{
			var client = new TcpClient();
			byte[] response = null;
			server = ServerEndPoint;
			try
			{
				client.Connect(server);
				// Over TCP each read waits 3000 ms, less than the UDP timeout.
				client.Client.ReceiveTimeout = 3000;

				using (var ios = client.GetStream())
				{
					ios.Write(EncodeLength(request.Length));
					ios.Write(request);

					var length = DecodeLength(ios);
					response = new byte[length];
					var offset = 0;
					// Read may return fewer bytes than requested, so this loops until the
					// announced length has arrived or the stream ends.
					while (offset < length)
					{
						var count = ios.Read(response, offset, length - offset);
						if (count <= 0)
						{
							break;
						}
						offset += count;
					}
				}
			}
			catch (Exception e)
			{
				throw new DnsNameResolutionException("E2612-75: DNS resolver TCP " + (null == server ? "(default)" : "[" + server + "]") + " communication error.", e);
			}
			finally
			{
				client.Close();
			}

			return response;
		}

		/// -------------------------------------------------------------------
		/// <summary>
		///   Returns the system's preferred server.</summary>
		private IPAddress GetDefaultServerAddress()
		{
			// Null when the platform reports no servers, which makes ValidateServerEndPoint throw.
			return DnsPlatformConfiguration.DiscoverDnsServerAddresses().FirstOrDefault();
		}

		private DnsRequest CreateRequest()
		{
			// The ID is the low 16 bits of the tick count from a unique time.
			return new DnsRequest
			{
				TransactionID = (ushort)UniqueTimeSource.GetUniqueTime().Ticks
			};
		}
	}
}
