/*
 * Parses an advertisement XML stream. It scans every element, and each element in the manifest
 * namespace is read as a publication manifest. Manifests of the repository-advertisement kind
 * become results; other kinds are logged as warnings and dropped. Elements in other namespaces are
 * skipped, but their children are still scanned.
 */
using DORLERIA.Manifest;
using Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace DORLERIA.Repositories
{
    class RepositoryAdReader
    {
        public static Data.RepositoryAdCollection Parse(Stream input)
        {
            List<IPublicationManifest> manifests = new List<IPublicationManifest>();

            using (XmlReader reader = XmlReader.Create(input))
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.NamespaceURI)
                        {
                            case "quasadex:schema:manifest":

                                // Reading the element through a subtree reader and disposing it
                                // moves the outer reader to that element's end, so nested elements
                                // are not parsed again as separate manifests.
                                using (var subreader = reader.ReadSubtree())
                                {
                                    manifests.Add(ParseManifestElement(subreader));
                                }

                                break;
                        }
                    }
                }
            }


            // ToList forces the lazy ConvertManifest iterators, so any warnings are logged before
            // Parse returns.
            return new Data.RepositoryAdCollection() { Results = manifests.SelectMany(ConvertManifest).ToList() };
        }

        /// <summary>
        /// Yields one result for a repository advertisement, otherwise none.
        /// </summary>
        private static IEnumerable<Data.RepositoryAdResult> ConvertManifest(IPublicationManifest manifest)
        {
            Data.RepositoryAdResult result = null;

            switch (manifest.Template)
            {
                case ManifestKind.RepositoryAdvertisement:
                    result = ConvertRepositoryAdvertisement(manifest);
                    break;
                default:
                    Log.CreateWarning().WithHeader("W4805-13: DORLERIA advertisement element [" + manifest.Template.ToString() + "] was not used.").Submit();
                    break;
            }

            if (result != null)
            {
                yield return result;
            }
        }

        private static Data.RepositoryAdResult ConvertRepositoryAdvertisement(IPublicationManifest manifest)
        {
            Data.RepositoryAdResult result = new Data.RepositoryAdResult();

            result.DisplayName = manifest.DisplayName;
            result.Description = manifest.Description?.Trim();
            // The manifest's Location property becomes the repository URI.
            result.RepositoryURI = manifest.GetPropertyText("Location");
            result.LogoURI = manifest.GetPropertyText("LogoURI");
            result.HomePageURI = manifest.GetPropertyText("HomePageURI");
            result.Services = manifest.Services.ToList();

            return result;
        }

        private static IPublicationManifest ParseManifestElement(XmlReader reader)
        {
            // A manifest the factory cannot read throws, which fails parsing of the whole stream
            // and so the whole source.
            return XmlManifestFactory.Read(reader) ?? throw new NotSupportedException();
        }
    }
}
