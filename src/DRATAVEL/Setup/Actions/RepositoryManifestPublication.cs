/*
 * Publishes the repository owner's user manifest and then the repository manifest. This happens
 * when the repository reports no manifest, or whenever ForcePublication is set. Publishing needs
 * Owner general access, otherwise the step throws E4993-19 before anything is sent. Both
 * publications share one instruction context and take the display name and description from P.
 * They name the configured manifest catalog as publisher when there is one and pass each published
 * manifest to the configurator. Only the repository manifest carries network locations, built from
 * the enabled protocols.
 */
#region -- using --

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using DORLERIA.Manifest;
using DORLERIA.Repositories.Data;
using DORLERIA.Shell;
using DORLERIA.Shell.Abstract;
using DORLERIA.Shell.Model;

using Common;

using DRATAVEL.Configuration;
using DRATAVEL.Diagnostics;
using DRATAVEL.Setup.Abstract;

using Platform.Services;
using Platform.Services.Data;

#endregion

namespace DRATAVEL.Setup.Actions
{
    internal class RepositoryManifestPublication : ConfiguratorAction
    {
        public bool ForcePublication { get; set; }

        protected override async Task ExecuteOverride()
        {
            RepositorySessionStatus
            status = await this.Configurator.RepositoryConnect(tryOpenCredential: false);
            if (!status.IsManifestAvailable || this.ForcePublication)
            {
                if (!status.IsManifestAvailable)
                    Trace(Verbose, $"M4993-20: repository user and manifest unavailable, install ...");
                else
                    Trace(Verbose, $"M4993-20: repository user and manifest forced publication ...");
                if (status.GeneralAccess != "Owner")
                {
                    throw new System.ApplicationException("E4993-19: repository owner access required.");
                }

                await PublishToRepository();
            }
            else
            {
                Trace(Verbose, $"M4993-20: repository manifest is available.");
            }
        }

        private async Task PublishToRepository()
        {
            using (IInstructionContextHolder ic = CreateIC())
			{
				// The owner's user manifest goes out first, then the repository manifest in the
				// same context.
				await PublishRepositoryOwnerManifest( ic );
				await PublishRepositoryManifest( ic );
            }
        }

		private async Task PublishRepositoryManifest(IInstructionContextHolder ic)
		{
			PublishInstruction publish =
			new PublishInstruction()
				.WithRepository( this.Repository )
				.WithPublishers( GetPublisherCatalogLocations() );

			publish.Kind = ManifestKind.Repository;
			publish.DisplayName = P.RepositoryDisplayName;
			publish.Description = P.RepositoryDescription;
			publish.NetworkLocations = GetRepositoryNetworkLocations();

			Trace(Verbose, $"M4993-20: publish repository manifest ...");

			await publish.ExecuteAsync(ic);

			Trace(Verbose, $"M5264-27: repository manifest published:", publish.ManifestPublished.ToDebugString());
			Configurator.CaptureManifestPublished(publish.ManifestPublished);
		}

		private async Task PublishRepositoryOwnerManifest(IInstructionContextHolder ic)
		{
			PublishInstruction publish =
			new PublishInstruction()
				.WithRepository( this.Repository )
				.WithPublishers( GetPublisherCatalogLocations() );

			publish.Kind = ManifestKind.User;
			publish.DisplayName = P.RepositoryDisplayName;
			publish.Description = P.RepositoryDescription;

			Trace(Verbose, $"M4993-20: publish user manifest ...");

			await publish.ExecuteAsync(ic);

			Trace(Verbose, $"M5265-02: repository owner manifest published:", publish.ManifestPublished.ToDebugString());
			Configurator.CaptureManifestPublished(publish.ManifestPublished);
		}

        /// <summary>
        /// Yields nothing when no catalog is configured, so the instructions then get an empty
        /// publisher list.
        /// </summary>
        private IEnumerable<string> GetPublisherCatalogLocations()
        {
            var location = P.ManifestCatalog;
            if (location != null)
            yield return location;
        }

        private string GetRepositoryNetworkLocations()
        {
            List<string> locations = new List<string>();
            // For crrp, each relay endpoint, split on space, comma or semicolon, becomes one "r"
            // query parameter appended to crrp: and the host name.
            if (P.Protocols.Contains("crrp"))
            {
                System.Collections.Specialized.NameValueCollection nv = new System.Collections.Specialized.NameValueCollection();
                foreach (string relayFormattedUri in P.CubeNetRelayEndpoints.Split(' ', ',', ';'))
                    nv.Add("r", relayFormattedUri);
                locations.Add("crrp:" + P.HostName + "?" + UriConverter.EncodeQueryString(nv));
            }
            if (P.Protocols.Contains("https"))
            {
                locations.Add("https://" + P.HostName + ":"
                    + (P.RepositoryLocalHttpPort??"4712")+"/");
            }
            // Locations are joined with spaces; with neither protocol enabled the result is null
            // rather than an empty string.
            return locations.Any() ? locations.ToSeparatorList(" ") : null;
        }

    }
}
