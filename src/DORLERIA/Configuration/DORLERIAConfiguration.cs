/*
 * Holds the library's static settings: fixed file names and content types, default port and key
 * size, advertisement locations, and the per-user directories for containers, security material
 * and settings. Each directory sits behind a Lazy. A setter records a given path only until the
 * first read, and that read fixes the value, falling back to folders under local application data.
 * The static constructor builds the Lazy objects before anything reads them, and Reset rebuilds
 * them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using Common;
using Microsoft.Win32.SafeHandles;

namespace DORLERIA.Configuration {
  public static class DORLERIAConfiguration {
    public const string ManifestFileName = "manifest.xml";

    public static string BodyFileName="body.html";

    public const string ChangeSetNamespaceURI="quasadex:dorleria";

    public const string EncryptedChainKeyContentType="x-quasadex/key-icyve43t";

    public const string EncryptedSignatureKey="x-quasadex/key-ipgtchui";

    public static int ApplicationDefaultPort=> 55555;

    /// <summary>
    /// Invalidate runs first because every directory getter and setter dereferences a Lazy field
    /// that stays null until then.
    /// </summary>
    static DORLERIAConfiguration() {
      Invalidate();
      BasicUIVirtualPath=".basic-4645-resources";
      AdvertisementLocations=
        ValidateAdvertisementLocations().ToArray();
      return;
      }

    public static string ContainerLocation { 
      get => _containerdirectory.Value;
      set => SetContainerDirectory(value);
      }

    public static bool WasContainerDirectoryEvaluated=>_containerdirectory.IsValueCreated;

    /// <summary>
    /// Each read evaluates SecurityDirectory, which fixes it, and creates the subfolder if it is
    /// missing; the other security subfolders below behave the same way.
    /// </summary>
    public static string CredentialDirectory => EnsureDirectoryExists(Path.Combine(
      SecurityDirectory,"PFX"));

    public static string TrustedRootsDirectory => EnsureDirectoryExists(Path.Combine(
      SecurityDirectory, "TrustedRoots"));

    public static string CertificateCacheDirectory => EnsureDirectoryExists(
      Path.Combine(SecurityDirectory, "CertificateCache"));

    public static string SecurityDirectory { 
      get => _securitydirectory.Value;
      set => SetSecurityDirectory(value);
      }

    /// <summary>
    /// With no given path this falls back to SecurityDirectory, so reading it also fixes the
    /// security directory, and later SecurityDirectory sets throw.
    /// </summary>
    public static string SettingsDirectory {
      get => _settingsdirectory.Value;
      set => SetSettingsDirectory(value);
      }

    public static bool DisableNotificationsGlobally { get; set; }

    public static bool DisableSharedContainer { get; set; }

    public static string DefaultLogDestinationURL=> "https://logup.repository-host.example:42102/";

    public static string ProjectDirectory { get; set; }

    public static string BasicUIVirtualPath {
      get; set;
      }

    public static int DefaultRSAKeySize=>2048;

    public static string[] AdvertisementLocations { 
      get; set;
      }

    public static Assembly DefaultResourceAssembly {
      get; set;
      }

    public static string DeviceCertificateNameDefault=> "DEVICE-4649-03";

    public static string DeviceCertificateDirectory => 
      EnsureDirectoryExists(Path.Combine(SecurityDirectory,"DeviceCredentials"));

    public static string DeviceCertificateKeyStoreName => "CatChat4987";

    public static string CatalogServiceName=>"quasadex:publishing:p4953-03";

    public static string ManifestCertificateFileName {
      get;
      } = "certificate.cer";

    public static string ManifestCertificateChainFileName {
      get;
      } = "certificate.p7b";

    /// <summary>
    /// New Lazy objects let the directories be set and evaluated again. Given paths are not
    /// cleared, so without new sets the next reads return the same paths again.
    /// </summary>
    public static void Reset() {
      Invalidate();
      }

    public static string GetDefaultContainerFile(string collectionuri,string username) {
      string container=GetCollectionContainerFileName(collectionuri,username);
      string result=Path.Combine(ContainerLocation,container);
      return result;
      }

    /// <summary>
    /// Joins a fixed prefix, the user name and, only when DisableSharedContainer is true, the
    /// collection URI, using ':' as separator, then passes the result through ToSHA256 and
    /// To20String. With the flag false, every collection of one user gets the same file name; with
    /// it true, each collection URI gets its own.
    /// </summary>
    public static string GetCollectionContainerFileName(string collectionuri,
      string username) {
      List<string> lsteo=new List<string>();
      lsteo.Add("quasadex:container:R4534-19:");
      lsteo.Add(username);
      if(DisableSharedContainer) {
        lsteo.Add(collectionuri);
        }
      string result=StringExtensions.ToSeparatorList(lsteo,":").ToSHA256().To20String();
      return result;
      }

    /// <summary>
    /// Roots subpath under the local application data folder and creates the folder with any
    /// missing parents; two names yield that root plus the two folders nested in that order.
    /// </summary>
    public static string GetDefaultDirectory(params string[] subpath) {
      string result=Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
      result=Path.Combine(result,subpath.ToPlatformPath());
      if(!Directory.Exists(result)) {
        Directory.CreateDirectory(result);
        }
      return result;
      }

    /// <summary>
    /// The lambdas read the given-path fields at first evaluation, not here, so a set made after
    /// Invalidate but before the first read still takes effect.
    /// </summary>
    private static void Invalidate() {
      _securitydirectory=new Lazy<string>(() => ValidateSecurityDirectory());
      _containerdirectory=new Lazy<string>(()=>ValidateContainerDirectory());
      _settingsdirectory=new Lazy<string>(()=>ValidateSettingsDirectory());
      return;
      }

    private static string ValidateContainerDirectory() {
      string result=_givencontainerdirectory??GetDefaultDirectory("QUASADEX","DORLERIA");
      return result;
      }

    private static string ValidateSettingsDirectory() {
      string result=_givensettingsdirectory??SecurityDirectory;
      return result;
      }

    private static string ValidateSecurityDirectory() {
      string result=_givensecuritydirectory??GetDefaultDirectory("QUASADEX","Security");
      return result;
      }

    /// <summary>
    /// Yields the settings entry first, then one host: the development host on Win32NT platforms
    /// and the preview host elsewhere, because isdebug is true. The constructor calls ToArray, so
    /// this runs once.
    /// </summary>
    private static IEnumerable<string> ValidateAdvertisementLocations() {
      var isdebug=true;
      var iswindows=Environment.OSVersion.Platform==PlatformID.Win32NT;
      yield return "settings:repository-advertisement.xml";
      if(isdebug && iswindows) {
        yield return "https://devel.repository-host.example/repository-advertisement.xml";
        }
      else {
        yield return "https://preview.repository-host.example/repository-advertisement.xml";
        }
      }

    /// <summary>
    /// After evaluation the setter throws, so a directory callers may already have used cannot
    /// change. Before that, repeated sets simply replace the given path.
    /// </summary>
    private static void SetContainerDirectory(string value) {
      if(!_containerdirectory.IsValueCreated) {
        _givencontainerdirectory=value;
        }
      else {
        throw new InvalidOperationException("E4584-01: container directory was already evaluated.");
        }
      }

    private static void SetSecurityDirectory(string value) {
      if(!_securitydirectory.IsValueCreated) {
        _givensecuritydirectory=value;
        }
      else {
        throw new InvalidOperationException("E4584-04: security directory was already evaluated.");
        }
      }

    private static void SetSettingsDirectory(string value) {
      if(!_settingsdirectory.IsValueCreated) {
        _givensettingsdirectory=value;
        }
      else {
        throw new InvalidOperationException("E4584-02: settings directory was already evaluated.");
        }
      }

    private static string EnsureDirectoryExists(string argument) {
      if(!Directory.Exists(argument)) {
        Directory.CreateDirectory(argument);
        }
      return argument;
      }

    /// <summary>
    /// Null means no path was given, and the matching Validate method then uses its default.
    /// </summary>
    private static string _givensecuritydirectory;

    private static Lazy<string> _securitydirectory;

    private static string _givencontainerdirectory;

    private static Lazy<string> _containerdirectory;

    private static string _givensettingsdirectory;

    private static Lazy<string> _settingsdirectory;
    }
  }
