using Common;
using BRIVOTEC.Network.Exceptions;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Physical;
using BRIVOTEC.Security;
using BRIVOTEC.Security.Data;
using System;
using System.Security.Cryptography;

namespace BRIVOTEC.Network.Logical
{
	using Network.Abstract;

	// ---------------------------------------------------------------------------------
	/// <summary>
	/// M4101-05: singleton network address allocation manager.
	/// </summary>
	public static class NetworkAddressManager
	{
		/// <summary>
		/// Both singletons are lazy so the security provider is only created on first use; the
		/// address manager reads Security when it is built, so it always shares the same provider
		/// instance.
		/// </summary>
		private static readonly Lazy<ISecurityProvider> _security;
		private static readonly Lazy<IAddressManager> _addressmanager;
		/// <summary>
		/// Seeded once in the static constructor; address names below use RandomNumberGenerator
		/// instead.
		/// </summary>
		private static Random _random;

		/// <summary>
		/// M4049-04: CubeNet security provider.
		/// </summary>
		public static ISecurityProvider Security => _security.Value;

		/// <summary>
		/// M4049-04: address management table.
		/// </summary>
		public static IAddressManager AM => _addressmanager.Value;

		/// <summary>
		/// M4101-02: external network address validation event.
		/// </summary>
		public static event AddressValidationEventHandler AddressValidationHandler;

		/// <summary>
		/// M4101-02: validate network address trust.
		/// </summary>
		internal static bool ValidateNetworkAddressTrust(object sender, CubeNetPublicKeyInfo key, string networkname)
		{
			bool result = true;
			// Keys matching the default key's identifier are accepted without raising the event; a
			// null default key never matches, so every key then goes to the handlers.
			if (NetworkAddressManager.Security.DefaultKey?.KeyIdentifier != key.KeyIdentifier)
			{
				// Copied to a local so a handler unsubscribing between the null check and the call
				// cannot cause a null invocation.
				AddressValidationEventHandler ev = AddressValidationHandler;
				if (ev != null)
				{
					AddressValidationEventArgs e = new AddressValidationEventArgs(key, networkname);
					// With several subscribers only the args' final IsAccepted counts; with no
					// subscriber the key is accepted.
					ev(null, e);
					result = e.IsAccepted;
				}
			}
			return result;
		}


		// -----------------------------------------------------------------------------
		// name: NetworkAddressManager ctor
		// note: singleton initialization.
		static NetworkAddressManager()
		{
			_random = new Random();
			_security = new Lazy<ISecurityProvider>(CreateDefaultSecurityProvider);
			_addressmanager = new Lazy<IAddressManager>(CreateAddressManager);
		}

		public static bool Verbose => ClassTrace.IsTraceEnabled(typeof(NetworkAddressManager));

		private static void Trace(bool condition, string message)
		{
			if (condition)
			{
				Log.CreateDebug().WithHeader("[{0,-30}] {1}", nameof(NetworkAddressManager), message).Submit();
			}
		}

		// -----------------------------------------------------------------------------
		// name: CreateDefaultSecurityProvider
		// note: return default security provider.
		private static ISecurityProvider CreateDefaultSecurityProvider()
		{
			return CubeNetSecurityFactory.CreateProvider();
		}

		// -----------------------------------------------------------------------------
		// name: CreateAddressManager
		// note: return address manager.
		private static IAddressManager CreateAddressManager()
		{
			return new AddressManager(NetworkAddressManager.Security);
		}

		// -----------------------------------------------------------------------------
		// name: GetRandomNetworkName
		// note: return random network name.
		public static string GetRandomNetworkName(string prefix)
		{
			int rnd;
			string randomAddress;
			byte[] buf = new byte[4];

			// The value is reduced modulo 1000000, so names span 0 to 999999; "D4" only pads to
			// four digits, e.g. 42 gives prefix + "0042" and 123456 gives prefix + "123456", so
			// name length varies.
			RandomNumberGenerator.Create().GetBytes(buf);
			rnd = (int)(BitConverter.ToUInt32(buf, 0) % 1000000u);
			randomAddress = prefix + rnd.ToString("D4");
			return randomAddress;
		}

		public static NetworkAddress AllocateAddress(String prefix = "B")
		{
			String rndid = GetRandomNetworkName(prefix);

			// Passing a null key leaves key choice to the address manager.
			NetworkAddress la = NetworkAddressManager.AM.Compute(rndid, null);
			Trace(NetworkAddressManager.Verbose, "M4049-04: address " + la + " allocated (" + rndid + ").");
			return la;
		}

		// -------------------------------------------------------------------------
		// name: ComputeAddress
		// note: compute(generate) network address OR return existing logical address object.
		public static NetworkAddress ComputeAddress(string networkname, object key = null)
		{
			// A null name becomes a random "X"-prefixed name; an empty string is passed through
			// unchanged.
			networkname = networkname ?? GetRandomNetworkName("X");
			return AM.Compute(networkname, key);
		}

		// -------------------------------------------------------------------------
		// name: ComputeAddress
		// note: compute network address using parameters in subject object.
		public static NetworkAddress ComputeAddress(Subject subject)
		{
			return AM.Compute(subject.NetworkName, subject.PublicKey);
		}


		// -------------------------------------------------------------------------
		// name: CreateCertificate
		// note: create cubenet certificate with security provider.
		public static CubeNetCertificate CreateCertificate(NetworkAddress address, bool disabled = false)
		{
			// note: this function MUST supply private key to security provider.
			CubeNetPublicKeyInfo pki = address.PublicKey;
			// Resolved before the private key check below, which throws regardless of disposition.
			CertificateDisposition disposition = disabled ? CertificateDisposition.Disabled : CertificateDisposition.Ordinary;
			Subject subject = new Subject(address.NetworkName, pki);

			// The certificate is self-signed with this key, so an address holding only a public
			// key is rejected here.
			if (!pki.HasPrivateKey)
			{
				throw new InvalidOperationException("E5198-05: LNA " + (address?.ToString()) + " private key required.");
			}

			return NetworkAddressManager.Security.CreateCertificate(pki, subject, disposition, null);
		}

		public static CubeNetCertificate CreateCertificate(string networkname, object key = null)
		{
			NetworkAddress address = ComputeAddress(networkname, key: key);
			return CreateCertificate(address, disabled: false);
		}


		// --------------------------------------------------------------------------------
		// name: LoadAddress
		// note: load network address.
		public static NetworkAddress LoadAddress(object argument) => AM.Load(argument);

		// -----------------------------------------------------------------------------------------------
		// name: ValidateAddress
		// note: validate network address.
		public static NetworkAddress ValidateAddress(NetworkAddress address)
		{
			// Returns the same instance so callers can validate inline in an expression.
			if (address == null)
			{
				throw new NetworkAddressRequiredException("E3964-11: network address required.");
			}
			return address;
		}
	}
}
