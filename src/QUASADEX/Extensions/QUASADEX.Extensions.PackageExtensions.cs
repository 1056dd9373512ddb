/*
 * Reads package facts out of a package's manifest items or a publication descriptor's items. Most
 * getters filter the item list by element type and take the last match, so a later element
 * overrides an earlier one of the same kind. Version text comes from one private helper shared by
 * the package and descriptor overloads, and the display name and default document are built on top
 * of the other getters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUASADEX.Commands.Deployment;
using QUASADEX.Commands.Deployment.Elements;
using QUASADEX.Commands.Namespace;
using QUASADEX.Commands.Publication;
using QUASADEX.Commands.Publication.Elements;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes.UserInterfaces;
using Common;


namespace QUASADEX.Extensions
{
    public static class PackageExtensions
    {

        public static string GetApplicationName(this IPackageObject package)
        {
            // When there is no manifest, or no identifier element, the placeholder name is
            // returned instead of throwing.
            var name = package.Manifest?.Items.OfType<PackageIdentifierElement>().LastOrDefault();
            return name == null ? "(unamed package)" : name.Name;
        }

        public static string GetVersion(this IPackageObject package)
        {
            return GetVersion(package?.Manifest?.Items);
        }

        public static string GetVersion(this PublicationDescriptor descriptor)
        {
            return GetVersion(descriptor?.Items);
        }

        /// <summary>
        /// Returns null when the version text does not parse, which includes the "(no-version)" and
        /// "(bad-version)" placeholders; "1.2.3" gives Version 1.2.3.
        /// </summary>
        public static System.Version GetVersionNumbers(this PublicationDescriptor descriptor)
        {
            var version = GetVersion(descriptor?.Items);
            System.Version.TryParse(version, out var numbers);
            return numbers;
        }

        private static string GetVersion(IEnumerable<object?>? items)
        {
            var version = items?.OfType<PackageVersionElement>().LastOrDefault();
            // Three outcomes: the element's Version when it is a string, "(bad-version)" when it
            // holds something else, and "(no-version)" when there is no version element.
            return version != null ? (version.Version as string ?? "(bad-version)") : "(no-version)";
        }

        public static string? GetBranch(this IPackageObject? package, string? defaultbranch = null)
        {
            var branch = package?.Manifest.Items.OfType<PackageBranchElement>().LastOrDefault();
            // A branch element whose Branch is not a string yields null, not the default; the
            // default is used only when no branch element exists.
            return branch != null ? branch.Branch as string : defaultbranch;
        }
        
        public static SessionIdentifier GetIdentifier(this IPackageObject package)
        {
            // The identifier element is picked through TheOneAndOnly rather than the last-match
            // rule the other getters use.
            return new SessionIdentifier(package.Manifest.Items.OfType<PackageIdentifierElement>().TheOneAndOnly().Unique);
        }

        public static DateTime? GetBuildTime(this IPackageObject package)
        {
            // Unlike GetVersion, this takes the first version element; a build time left at
            // DateTime.MinValue counts as unset.
            var build=package.Manifest.Items.OfType<PackageVersionElement>().FirstOrDefault();
            if(build == null) return null;
            if(build.BuildTime == DateTime.MinValue) return null;
            return build.BuildTime;
        }

        public static PackageReference GetPackageReference(this IPackageObject package) => package.Reference;

        public static string GetDisplayName(this IPackageObject package)
        {
            string name = package.GetApplicationName();
            string? version = package.GetVersion();
            // For example, name "shop" with version "2.1" gives "shop/2.1", and with no version
            // element it gives "shop/(no-version)".
            if (version != null) name += "/" + version;
            return name;
        }

        public static IEnumerable<string> GetExcludeFilter(this IPackageObject package, params string[] defaults)
        {
            // Filters from the manifest come first and the given defaults follow; ToList makes the
            // result a snapshot.
            var list = package.Manifest.Items.OfType<PackageExcludeFilterElement>().Select(e => e.Filter);
            list = list.Concat(defaults);
            return list.ToList();
        }

        public static IEnumerable<PackageEssentialElement> GetEssentials(this IPackageObject package, StereoType kind)
        {
            // The kind instance is used only for its runtime type, so an essential matches when
            // its Purpose is that type or derives from it.
            return package.Manifest.Items.OfType<PackageEssentialElement>().Where(e => kind.GetType().IsAssignableFrom(e.Purpose.GetType()));
        }

        public static PackageEssentialElement? GetEssential(this IPackageObject package, StereoType kind)
        {
            var found = package.Manifest.Items.OfType<PackageEssentialElement>().Where(e => kind.GetType().IsAssignableFrom(e.Purpose.GetType())).LastOrDefault();
            return found;
        }

        public static PackageEssentialElement? GetEssential(this PublicationDescriptor descriptor, StereoType kind)
        {
            var found = descriptor.Items.OfType<PackageEssentialElement>().Where(e => kind.GetType().IsAssignableFrom(e.Purpose.GetType())).LastOrDefault();
            return found;
        }

        public static string GetDefaultDocument(this IPackageObject package)
        {
            var action = package.GetEssential(new PresentationDefaultPageStereoType());
            // Falls back to "index.html" when the package declares no default-page essential.
            return action==null? "index.html" : action.RelativeURI;
        }

        public static INamespaceHandle GetEssentialHandle(this IPackageObject package, StereoType kind, INamespaceHandle? container = null)
        {
            var ess = package.GetEssential(kind);
            // Fails when no matching essential exists, and again when neither the container nor
            // package.Resident gives a root.
            if (ess == null) throw new Exception($"[ESSENTIAL] essential [{kind}] not found in package [{package}].");
            var specifier = new NamespacePathSpecifier();
            specifier.Root = container ?? package.Resident!;
            if(specifier.Root == null) throw new Exception($"[ESSENTIAL] essential [{kind}] is missing a projection.");
            // The essential's RelativeURI is split into path segments under that root, and the
            // handle is opened on package.Target.
            specifier.Path = PathBuilder.Parse(ess.RelativeURI).ToArray();
            return package.Target.OpenNamespaceHandle(specifier, false);
        }
        
        public static string GetSourceURI(this IPackageObject package)
        {
            // Sources without a URI get a generated identifier built from the package's ToString.
            return package.Source is IObjectWithURI ? ((IObjectWithURI) package.Source).URI : $"quasadex:someobject:{package}";
        }
    }
}
