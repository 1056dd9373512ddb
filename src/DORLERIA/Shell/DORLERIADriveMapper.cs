/*
 * Process-wide registry of drive-mapping providers and of drive mappings keyed case-insensitively
 * by mount point. The static constructor registers two providers. CreateMapping returns the
 * existing mapping for a mount point or creates one. Clear stops every mapping, waits for all of
 * them, then disposes them. GetProviderForWorkspace chooses a provider by name, falling back to
 * DefaultProvider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Common;

using DORLERIA.Shell.Data;
using DORLERIA.Shell.Mapping;
using DORLERIA.Drivers.DAV;
using DORLERIA.Drivers.WinFSP;

using System.Security.Cryptography.X509Certificates;

namespace DORLERIA.Shell
{
	public static class DORLERIADriveMapper
	{
		public static String DefaultProvider = "WebDAV";
		public static X509Certificate2 ServerCertificate;

		private static readonly Dictionary<string, IAONDriveMapping> _mappings = new Dictionary<string, IAONDriveMapping>(StringComparer.InvariantCultureIgnoreCase);
		private static readonly Dictionary<String, IDriveMappingProvider> _providers = new Dictionary<string, IDriveMappingProvider>(StringComparer.InvariantCultureIgnoreCase);

		static DORLERIADriveMapper()
		{
			RegisterDriver(new DAVMappingProviderFactory());
			RegisterDriver(new WinFSPMappingProvider());
		}

		
		public static void RegisterDriver(IDriveMappingProvider argument)
		{
			lock (DORLERIADriveMapper._providers)
			{
				// A provider registered under an existing name replaces the earlier one.
				_providers[argument.Name] = argument;
			}
		}

	
		public static IAONDriveMapping CreateMapping(DriveMappingParameters p)
		{
			if (String.IsNullOrWhiteSpace(p.MountPoint))
			{
				throw new ArgumentException("E5264-08: missing host drive-letter or mount-point.");
			}
			// "X:" and "x:" share one mapping; a later call's other parameters are ignored once a
			// mapping exists.
			var key = p.MountPoint.ToLower();
			IAONDriveMapping result;
			lock (DORLERIADriveMapper._mappings)
			{
				if (!DORLERIADriveMapper._mappings.TryGetValue(key, out result))
				{
					result = new DriveMapping(p);
					DORLERIADriveMapper._mappings.Add(key, result);
				}
			}
			return result;
		}

	
		public static void Clear()
		{
			List<Task> tasks = new List<Task>();
			// The context disposes the mappings when the using block ends, which is after WaitAll,
			// so every stop has finished first.
			using (DisposalContext context = new DisposalContext(true))
			{
				lock (DORLERIADriveMapper._mappings)
				{
					foreach (IAONDriveMapping mapping in DORLERIADriveMapper._mappings.Values)
					{
						tasks.Add(mapping.Stop());
						context.AddDisposal(mapping);
					}
					// The registry is emptied before the wait, so a CreateMapping call made during
					// the wait builds a fresh mapping.
					DORLERIADriveMapper._mappings.Clear();
				}
				Task.WaitAll(tasks.ToArray());
			}
		}

		internal static IDriveMappingProvider GetProviderForWorkspace(IWorkspace workspace, String preferred = null)
		{
			// A null preferred name falls back to DefaultProvider, initially "WebDAV".
			String id = preferred ?? DefaultProvider;
			if (!_providers.TryGetValue(id, out var result))
			{
				throw new System.ApplicationException("E5263-11: drive mapping provider " + id.Quote() + " not found.");
			}
			return result;
		}
	}
}
