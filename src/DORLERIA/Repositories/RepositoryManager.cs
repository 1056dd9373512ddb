using DORLERIA.Converters;
using DORLERIA.Repositories.Abstract;
using DORLERIA.Streams.Abstract;
using DORLERIA.Streams.Caching;
using Common;
using Common.Collections;
using Security;
using Security.Context;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Linq.Expressions;

namespace DORLERIA.Repositories
{
   using Validation;

   /// <summary>
   /// Represents client access to an DORLERIA repository.
   /// </summary>
   [ObjectFactory(ObjectFactoryMode.Singleton)]
   public class RepositoryManager : IRepositoryManager
   {
      private readonly Dictionary<string, RepositoryEntry> _repositories;
      private readonly Dictionary<string, RepositoryEntry> _aliases;
      private readonly Dictionary<string, PropertyEntry> _properties;
      private readonly Lazy<IStreamRepository> _volatilestore;
      private Lazy<LocalStreamRepository> _localstreamcache;
      private Lazy<string> _localdirectory;

      /// <summary>
      /// The process private singleton instance of the repository manager.
      /// </summary>
      private static readonly Lazy<RepositoryManager> _instance = new Lazy<RepositoryManager>(() => new RepositoryManager());

      /// <summary>
      /// Returns the global singleton instance of the repository manager.
      /// </summary>
      public static RepositoryManager Instance => _instance.Value;

      public Streams.Abstract.IIoDispatcher IoDispatcher { get; }

      public IStreamRepository VolatileStore => _volatilestore.Value;

      public ILocalStreamRepository LocalStreamCache => _localstreamcache.Value;

      public string LocalCacheDirectory => _localdirectory.Value;

      /// <summary>
      /// The user streams are downloaded as: the workspace's, which sets it (null: anonymous).
      /// </summary>
      public ISecurityContext DefaultSecurity { get; set; }

      /// <summary>
      /// Returns or sets the default local cache directory which can be used process wide.
      /// </summary>
      /// <value></value>
      public static string DefaultLocalCacheDirectory { get; set; }

      /// <summary>
      /// Resets a repository manager instance.
      /// </summary>
      private RepositoryManager()
      {
         _aliases = new Dictionary<string, RepositoryEntry>();
         _properties = new Dictionary<string, PropertyEntry>();
         _repositories = new Dictionary<string, RepositoryEntry>();
         _volatilestore = new Lazy<IStreamRepository>(() => new VolatileStreamRepository());

         Invalidate();

         IoDispatcher = new Streams.IO.IoDispatcher();

         RegisterProperty(typeof(Publications.INotificationService), null, GetNotificationService, true);
      }

      public override string ToString() => GetType().Name;

      static internal bool Verbose => ClassTrace.IsTraceEnabled(typeof(RepositoryManager));

      /// <summary>
      /// Invalidates the state of the repository.
      /// </summary>
      private void Invalidate()
      {
         _localdirectory = new Lazy<string>(ValidateLocalCacheDirectory);

         _localstreamcache = new Lazy<LocalStreamRepository>(() => new LocalStreamRepository(LocalCacheDirectory));
      }

      /// <summary>
      /// Validates the local cache directory.
      /// </summary>
      /// <returns>Returns the ctive cache it.</returns>
      /// <exception cref="DirectoryNotFoundException"></exception>
      private string ValidateLocalCacheDirectory()
      {
         // DefaultLocalCacheDirectory takes precedence over the CacheDirectory app setting. Only
         // the built-in fallback path is created on demand; a configured path must already exist,
         // or the check below throws.
         var result = DefaultLocalCacheDirectory ?? ConfigurationManager.AppSettings["CacheDirectory"];
         //
         // default to C:\users\<login>\AppData\Local\QUASADEX\Cache
         //
         if (result == null)
         {
            result = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "QUASADEX", "Cache");

            if (!Directory.Exists(result))
               Directory.CreateDirectory(result);
         }

         if (!Directory.Exists(result)) throw new DirectoryNotFoundException("E4264-02: local cache directory " + result.Quote() + " was not found.");

         Trace(Verbose, "M4264-03: using local cache " + result.Quote() + ".");

         return result;
      }

      #region factory

      /// <summary>
      /// Returns a new repository entry by location uri.
      /// </summary>
      /// <param name="uri">The URI of the target repository.</param>
      /// <returns>Returns a respository object as specified.</returns>
      public IRepositoryLocator GetRepositoryLocator(string uri)
      {
         // A null uri is treated as the local host, so the first branch below also serves callers
         // passing nothing.
         uri = uri ?? ".";

         string hostname;
         //
         // local host uris are "." (1) and optionally contain one or more segments, such as ".:my/repository" (2)
         //
         if (uri == ".")
         {
            hostname = ".";
            uri = null;
         }
         //
         // this is an alias, host uris must be valid identifiers.
         //
         else if (NameValidation.ValidateIdentifier(uri))
         {
            // Aliases resolve only to entries already created here, so an alias works only after
            // its full host name has been looked up once (or re-looked up after Clear).
            RepositoryEntry result;
            lock (_repositories)
               if (!_aliases.TryGetValue(uri, out result)) throw new ApplicationException("E5167-07: repository alias " + uri.Quote() + " was not defined.");

            return result;
         }
         //
         // for host names the uri is not followed by any segments.
         //
         else if (NameValidation.ValidateHostName(uri))
         {
            hostname = uri;
            uri = null;
         }
         //
         // all other uri's contain a valid hostname, which we extract. it may well be missing or invalid.
         //
         else
         {
            // The order of checks matters: a bare identifier is taken as an alias before host name
            // validation runs, so a single-label host name can never be reached through this
            // method.
            hostname = UriDiscriminator.GetHostName(uri);

            if (hostname == null) throw new ArgumentException("E5166-28: unable to extract hostname from URI " + uri.Quote() + ".");

            uri = RepositoryUriValidator.NormalizeRepositoryURI(uri);

            if (IsLocalHost(hostname))
               if (Uri.TryCreate(uri, UriKind.Absolute, out var ore))
               {
                  // For a cube uri the key is built from the two fields after the scheme, with any
                  // query string dropped first.
                  if (ore.Scheme.StartsWith("http"))
                     hostname = ore.Host + ":" + ore.Port;
                  else if (ore.Scheme == "cube")
#pragma warning disable CA1307
                     hostname = uri.Split('?').First().Split(':').Skip(1).Take(2).ToSeparatorList(":");
#pragma warning restore CA1307
                  else
                     throw new NotSupportedException("E5167-04: scheme " + ore.Scheme.Quote() + " was not supported in conjunction with localhost.");
               }
         }

         // A localhost name passes this check only when it carries a port, which the branch above
         // supplies; a bare "localhost" without one is rejected here unless it is a valid host
         // name.
         if (hostname != "." && !IsLocalHost(hostname, true) && !NameValidation.ValidateHostName(hostname)) throw new ArgumentException("E5166-27: invalid hostname " + hostname.Quote() + ".");

         // The key is normalized and lowercased so that names differing only in case or Unicode
         // form share one entry.
         hostname = hostname.Normalize().ToLower();

         // Lookup, creation, registration and alias setup happen under one lock, so concurrent
         // callers for the same host always receive the same entry.
         lock (_repositories)
         {
            if (!_repositories.TryGetValue(hostname, out var result))
            {
               Trace(Verbose, "M5165-01: repository " + hostname.Quote() + " create entry ...", uri);

               result = CreateRepositoryEntry(hostname, uri);

               _repositories.Add(hostname, result);

               // The alias dictionary is written under the _repositories lock, not a lock of its
               // own; the alias read above holds it as well.
               RegisterAlias(result);

               Trace(Verbose, "M4380-01: repository " + hostname.Quote() + " added.", new { result.Location, Info = result.GetType().Name }.ToDebugString());
            }

            return result;
         }
      }

      /// <summary>
      /// Registers an alias name for the given repository.
      /// </summary>
      /// <param name="result"></param>
      private void RegisterAlias(RepositoryEntry result)
      {
         var hostname = result.HostName;
         if (NameValidation.ValidateHostName(hostname))
         {
            // Only dotted names get an alias, namely their first label: "db.example.org" registers
            // "db". A later host with the same first label replaces the earlier alias.
            var hnparts = result.HostName.Split('.');
            if (1 < hnparts.Length)
            {
               var name = hnparts[0];
               _aliases[name] = result;
               Trace(Verbose, "M5167-06: repository " + hostname.Quote() + " alias " + name.Quote() + " registered.");
            }
         }
      }

      /// <summary>
      /// Returns the character-based representation of the stream repository.
      /// </summary>
      /// <param name="uri"></param>
      /// <returns></returns>
      public IStreamRepository GetStreamRepository(IRepositoryLocator locator, ISecurityContext security = null)
      {
         // A locator of a foreign type is reduced to its Location and resolved again, so it maps
         // onto this manager's cached entry.
         RepositoryEntry entry = locator as RepositoryEntry ?? (RepositoryEntry)GetRepositoryLocator(locator.Location);

         entry.GetRepositoryService(out IStreamRepository result, security);

         return result;
      }

      /// <summary>
      /// Returns the character-based representation of the stream repository.
      /// </summary>
      /// <param name="uri"></param>
      /// <returns></returns>
      public IStreamRepository GetStreamRepository(string uri, ISecurityContext security = null) => GetStreamRepository(GetRepositoryLocator(uri), security);

      /// <summary>
      /// Returns a new writer appropriate for writing to the respective stream repository.
      /// </summary>
      /// <param name="rbs">Represents an optional repository binding source, an entry point to a hierarchy of stream repositories.</param>
      /// <returns>Returns a new instance of IRepositoryWriter.</returns>
      /// <exception cref="ArgumentNullException"></exception>
      /// <exception cref="ArgumentException"></exception>
      /// <exception cref="InvalidOperationException"></exception>
      public IRepositoryWriter GetWriter(Streams.IRepositoryBindingSource rbs = null) => new RepositoryWriter().WithBindingSource(rbs).WithCompression(Streams.Data.CompressionMethod.GZIP).WithProtection(new Streams.Data.ProtectionParameters(Streams.Data.ProtectionMethod.SP4253));

      /// <summary>
      /// Returns a new reader for the given location.
      /// </summary>
      /// <returns>Returns a new instance of the IRepositoryReader interface.</returns>
      /// <exception cref="ArgumentNullException"></exception>
      /// <exception cref="ArgumentException"></exception>
      public IRepositoryReader GetReader() => new RepositoryReader();

      /// <summary>
      /// Returns a list of all repositories this instance has created up till now.
      /// </summary>
      /// <returns></returns>
      public IEnumerable<IRepositoryLocator> GetRepositories()
      {
         // The local entry is excluded from the list; the volatile entry, when present, is
         // included.
         lock (_repositories)
            return _repositories.Values.Where(r => !(r is LocalRepositoryEntry)).ToArray();
      }

      /// <summary>
      /// Registers a well-known property for this instance.
      /// </summary>
      /// <param name="proptype"></param>
      /// <param name="propname"></param>
      /// <returns></returns>
      public void RegisterProperty(Type proptype, string propname, Func<IRepositoryLocator, ISecurityContext, Task<object>> getter, bool isshared = false)
      {
         var propkey = DerivePropertyKey(proptype, propname);

         lock (_properties)
         {
            var entry = new PropertyEntry(proptype, propname, getter, isshared);
            // Registering the same type and name again replaces the previous entry and its getter.
            _properties[propkey] = entry;

            Trace(Verbose, "M4554-11: repository property " + propkey.Quote() + " registered.");
         }
      }

      /// <summary>
      /// Returns a new repository entry by location uri.
      /// </summary>
      /// <param name="uri">The URI of the target repository.</param>
      /// <returns>Returns a respository object as specified.</returns>
      internal PropertyEntry GetPropertyEntry(Type proptype, string propname, bool nothrow = false)
      {
         var key = DerivePropertyKey(proptype, propname);

         PropertyEntry entry;
         lock (_properties)
         {
            if (!_properties.TryGetValue(key, out entry))
            {
               // With nothrow set, an unregistered key yields null instead of throwing.
               if (!nothrow) throw new ArgumentException("E4507-17: property " + key.Quote() + " was not registered.");
            }
         }

         return entry;
      }

      /// <summary>
      /// Resets the repository manager. Any future calls will forcefully create new remote instances.
      /// </summary>
      public void Clear()
      {
         HashSet<PropertyEntry> properties;
         lock (_repositories)
         {
            _repositories.Clear();
            _aliases.Clear();
            // The property snapshot is taken under the _repositories lock, not the _properties
            // lock, and each entry is cleared outside any lock.
            properties = new HashSet<PropertyEntry>(_properties.Values);
         }

         foreach (var p in properties) p.Clear();

         // New lazies are created, so the cache directory is resolved again and a new local stream
         // cache is built on next use. That picks up changes to DefaultLocalCacheDirectory or to
         // app settings.
         Invalidate();

         Trace(Verbose, "M4924-02: DORLERIA repository manager cleared.");
      }

      /// <summary>
      /// Emits a terminating trace message.
      /// </summary>
      /// <param name="condition"></param>
      /// <param name="severity"></param>
      /// <param name="message"></param>
      /// <param name="data"></param>
      protected void Trace(bool condition, LogSeverity severity, string message, params object[] data)
      {
         if (condition) Log.Create(severity).WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
      }

      /// <summary>
      /// Emits a non-terminating trace message.
      /// </summary>
      /// <param name="condition"></param>
      /// <param name="message"></param>
      /// <param name="data"></param>
      protected void Trace(bool condition, string message, params object[] data) { if (condition) Trace(true, LogSeverity.Debug, message, data); }

      #endregion factory

      #region client

      /// <summary>
      /// Returns the indicated target repository (unvalidated). Shorches the call
      /// to the process wide repository manager instance.
      /// </summary>
      /// <param name="location">the id or uri (*1) to the target repository</param>
      /// <returns>A new instance of the target repository.</returns>
      public static IRepositoryLocator Lookup(string location) => Instance.GetRepositoryLocator(location);

      /// <summary>
      /// Returns the indicated target repository (unverified).
      /// </summary>
      /// <param name="locations">the ids or uris (*1) to the target repositories</param>
      /// <returns>A new instance of the target repository.</returns>
      public static IEnumerable<IRepositoryLocator> Lookup(IEnumerable<string> locations) => new OrderedSet<IRepositoryLocator>(locations.Select(Lookup));

      /// <summary>
      /// Validates and returns the repository and hostname from the given location string.
      /// </summary>
      /// <param name="uri"></param>
      /// <param name="repository"></param>
      /// <param name="hostname"></param>
      /// <returns></returns>
      private RepositoryEntry CreateRepositoryEntry(string hostname, params string[] epuris)
      {
         RepositoryEntry result;

         if (hostname == ".")
            result = new LocalRepositoryEntry(this);
         else if (hostname == "#") // <-- there is no volatile repository uri ...
            result = new VolatileRepositoryEntry(this);
         else
            result = new RemoteRepositoryEntry(this, hostname, epuris);

         return result;
      }

      /// <summary>
      /// Validates the given location string and returns its normalized variant.
      /// </summary>
      /// <param name="uri"></param>
      /// <returns></returns>
      private string NormalizeRepositoryURI(string uri)
      {
         uri = uri ?? ".";

         uri = RepositoryUriValidator.NormalizeRepositoryURI(uri);

         return uri;
      }

      /// <summary>
      /// Returns a canonical name of the property.
      /// </summary>
      /// <param name="location"></param>
      /// <param name="proptype"></param>
      /// <param name="propname"></param>
      /// <returns></returns>
      private string DerivePropertyKey(Type proptype, string propname)
      {
         // The key is the type's full name, with "#name" appended only when a name is given, so a
         // null name and a named property never collide.
         return proptype.FullName + (propname != null ? "#" + propname : null);
      }

      /// <summary>
      /// Returns a canonical name of the repository.
      /// </summary>
      /// <param name="location"></param>
      /// <returns></returns>
      private string DeriveRepositoryKey(string uri)
      {
         // Everything from the first '?' onward is dropped; for example, "host/repo?x=1" becomes
         // "host/repo".
         return uri.Split('?').First();
      }

      /// <summary>
      /// Returns a notification service custom to the indicated repository.
      /// </summary>
      /// <param name="locator"></param>
      /// <param name="property"></param>
      private Task<object> GetNotificationService(IRepositoryLocator locator, ISecurityContext context)
      {
         return RepositoryDriverFactory.GetNotificationService(locator, context);
      }

      /// <summary>
      /// Returns true, if the given hostname locates to the local system. optionally also checks for that matching protocol is given as well.
      /// </summary>
      /// <param name="somehostname"></param>
      /// <param name="requireport"></param>
      /// <returns></returns>
      internal static bool IsLocalHost(string somehostname, bool requireport = false)
      {
         var parts = somehostname.Split(':');

         // Only the first ':' field is compared, case-insensitively.
         var result = "localhost".Equals(parts.FirstOrDefault(), StringComparison.InvariantCultureIgnoreCase);
         // With requireport, the result depends only on whether a ':' part exists, and the
         // localhost test above is discarded.
         if (requireport)
            result = 1 < parts.Length;

         return result;
      }

      #endregion client
   }
}
