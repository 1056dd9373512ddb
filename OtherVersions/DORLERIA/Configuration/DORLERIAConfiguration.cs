/*
 * Holds process-wide settings as static members: fixed constants, settable flags, and three
 * directories (security, container, settings) that are each resolved lazily. A directory can be
 * overridden through its setter only until its Lazy value is first read; after that the setter
 * throws, and Reset replaces the Lazy holders so that the directories can be overridden again. The
 * settings directory falls back to the security directory, and the security subdirectories are
 * created each time they are read. Container file names come from a hash of the user name, with
 * the collection URI added when shared containers are disabled.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using Common;
using System.Linq;

namespace DORLERIA.Configuration
{
    public static class DORLERIAConfiguration
    {

        /// <summary>
        /// Overrides stored by the setters; null means the default is used. Reset does not clear
        /// these, so an earlier override stays in effect after Reset unless it is set again.
        /// </summary>
        private static string? _givensecuritydirectory;
        private static string? _givencontainerdirectory;
        /// <summary>
        /// Recreated by Invalidate. Whether a holder's Value has been created decides whether the
        /// matching setter may still change the override.
        /// </summary>
        private static Lazy<string> _securitydirectory;
        private static Lazy<string> _containerdirectory;
        private static Lazy<string> _settingsdirectory;
        private static string? _givensettingsdirectory;

        public static int ApplicationDefaultPort => 55555;

        public const string ManifestFileName = "manifest.xml";

        public static String BodyFileName = "body.html";

        public static String ContainerLocation { get => _containerdirectory.Value;  set => SetContainerDirectory(value); }

        /// <summary>
        /// Lets callers check before setting ContainerLocation, because the setter throws once this
        /// is true.
        /// </summary>
        public static bool WasContainerDirectoryEvaluated => _containerdirectory.IsValueCreated;

        /// <summary>
        /// Each read combines the path and creates the directory if it is missing. Reading it also
        /// resolves SecurityDirectory, which blocks any later change to that directory.
        /// </summary>
        public static String CredentialDirectory => DORLERIAConfiguration.EnsureDirectoryExists(
            Path.Combine(SecurityDirectory, "PFX"));

        public static String TrustedRootsDirectory => DORLERIAConfiguration.EnsureDirectoryExists(
            Path.Combine(SecurityDirectory, "TrustedRoots"));

        public static String CertificateCacheDirectory => DORLERIAConfiguration.EnsureDirectoryExists(
            Path.Combine(SecurityDirectory, "CertificateCache"));

        public static String SecurityDirectory { get => _securitydirectory.Value; set => SetSecurityDirectory(value); }

        public static String SettingsDirectory { get => _settingsdirectory.Value; set => SetSettingsDirectory(value); }

        public static bool DisableNotificationsGlobally { get; set; }

        public static bool DisableSharedContainer { get; set; }

        public static string DefaultLogDestinationURL => "https://logup.vendor-site.example:42102/";

        public static string? ProjectDirectory { get; set; }

        public static string? BasicUIVirtualPath { get; set; }

        public static int DefaultRSAKeySize => 2048;

        public static String[] AdvertisementLocations { get; set; }

        public static Assembly? DefaultResourceAssembly { get; set; }

        public static string DeviceCertificateNameDefault => "DEVICE-4649-03";

        public static string DeviceCertificateDirectory => DORLERIAConfiguration.EnsureDirectoryExists(
            Path.Combine(SecurityDirectory, "DeviceCredentials"));

        public static string DeviceCertificateKeyStoreName => "CatChat4987";

        /// <summary>
        /// Invalidate must run first so the Lazy fields exist before any property reads them. The
        /// advertisement list is evaluated once, here, so it reflects the platform at type
        /// initialization.
        /// </summary>
        static DORLERIAConfiguration()
        {
            DORLERIAConfiguration.Invalidate();
            DORLERIAConfiguration.BasicUIVirtualPath = ".basic-4645-resources";
            DORLERIAConfiguration.AdvertisementLocations = DORLERIAConfiguration.ValidateAdvertisementLocations().ToArray();
        }

        public static String CatalogServiceName => "quasadex:publishing:p4953-03";

        public static String ManifestCertificateFileName => "certificate.cer";
        
        public static String ManifestCertificateChainFileName => "certificate.p7b";

        private static void Invalidate()
        {
            _securitydirectory = new Lazy<String>(DORLERIAConfiguration.ValidateSecurityDirectory);
            _containerdirectory = new Lazy<String>(DORLERIAConfiguration.ValidateContainerDirectory);
            _settingsdirectory = new Lazy<String>(DORLERIAConfiguration.ValidateSettingsDirectory);
        }

        /// <summary>
        /// Reading ContainerLocation here resolves the container directory, so setting it
        /// afterwards throws.
        /// </summary>
        public static String GetDefaultContainerFile(String collectionuri, String username)
        {
            String result;
            String containerfilename;

            containerfilename = GetCollectionContainerFileName(collectionuri, username);
            result = Path.Combine(DORLERIAConfiguration.ContainerLocation, containerfilename);

            return result;
        }

        /// <summary>
        /// Joins the fixed prefix and the user name with ":", adding the collection URI only when
        /// DisableSharedContainer is set. The result is hashed with SHA-256 and formatted by
        /// To20String. So by default all collections of one user map to one container file, while
        /// the flag gives each collection its own file.
        /// </summary>
        public static string GetCollectionContainerFileName(string collectionuri, string username)
        {
            string result;
            List<string> parts = new List<string>();

            parts.Add("quasadex:container:R4534-19:");
            parts.Add(username);
            if (DORLERIAConfiguration.DisableSharedContainer)
            {
                parts.Add(collectionuri);
            }

            result = parts.ToSeparatorList(":").ToSHA256().To20String();
            return result;
        }

        /// <summary>
        /// Resolves the path under the per-user local application data folder and creates the
        /// directory if it is missing. For example, ("QUASADEX", "Security") gives that folder plus
        /// QUASADEX/Security in platform form.
        /// </summary>
        public static String GetDefaultDirectory(params String[] subpath)
        {
            String result;

            result = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            result = Path.Combine(result, subpath.ToPlatformPath());

            if (!Directory.Exists(result))
            {
                Directory.CreateDirectory(result);
            }

            return result;
        }

        /// <summary>
        /// Makes directories be resolved again on the next read and lets the setters work again;
        /// stored overrides are kept.
        /// </summary>
        public static void Reset()
        {
            DORLERIAConfiguration.Invalidate();
        }

        private static String ValidateContainerDirectory()
        {
            return _givencontainerdirectory ?? DORLERIAConfiguration.GetDefaultDirectory("QUASADEX", "DORLERIA");
        }

        /// <summary>
        /// Reading SecurityDirectory here also resolves the security directory, so
        /// SetSecurityDirectory throws afterwards.
        /// </summary>
        private static String ValidateSettingsDirectory()
        {
            return _givensettingsdirectory ?? SecurityDirectory;
        }

        private static String ValidateSecurityDirectory()
        {
            String result;

            result = _givensecuritydirectory ?? DORLERIAConfiguration.GetDefaultDirectory("QUASADEX", "Security");

            return result;
        }

        /// <summary>
        /// Yields the local settings entry first, then one remote URL. Because isdebug is set to
        /// true, the choice depends only on whether the platform is Win32NT.
        /// </summary>
        private static IEnumerable<String> ValidateAdvertisementLocations()
        {
            bool isdebug = true;
            bool iswindows = Environment.OSVersion.Platform == PlatformID.Win32NT;

            yield return "settings:repository-advertisement.xml";

            if (isdebug & iswindows)
            {
                yield return "https://devel.vendor-site.example/repository-advertisement.xml";
            }
            else
            {
                yield return "https://preview.vendor-site.example/repository-advertisement.xml";
            }
        }

        /// <summary>
        /// Accepts an override only while the lazy value has not been created. The value is not
        /// checked; null restores the default on the next evaluation.
        /// </summary>
        private static void SetContainerDirectory(String value)
        {
            if (!_containerdirectory.IsValueCreated)
            {
                _givencontainerdirectory = value;
            }
            else
            {
                throw new InvalidOperationException("E4584-01: container directory was already evaluated.");
            }
        }

        private static void SetSecurityDirectory(String value)
        {
            if (!_securitydirectory.IsValueCreated)
            {
                _givensecuritydirectory = value;

            }
            else
            {
                throw new InvalidOperationException("E4584-04: security directory was already evaluated.");
            }
        }

        private static void SetSettingsDirectory(String value)
        {
            if (!_settingsdirectory.IsValueCreated)
            {
                _givensettingsdirectory = value;
            }
            else
            {
                throw new InvalidOperationException("E4584-02: settings directory was already evaluated.");
            }
        }

        /// <summary>
        /// CreateDirectory also creates missing parent directories.
        /// </summary>
        private static String EnsureDirectoryExists(String argument)
        {
            if (!Directory.Exists(argument))
            {
                Directory.CreateDirectory(argument);
            }

            return argument;
        }
    }
}
