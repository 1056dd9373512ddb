using DORLERIA.Configuration;
using DORLERIA.Diagnostics;
using DORLERIA.Exceptions;
using DORLERIA.Publications;
using DORLERIA.Validation;
using Common;
using System;

namespace DORLERIA.Repositories
{

    /// <summary>
    /// Creates repository driver instances for repository locations.
    /// </summary>
    public class RepositoryDriverFactory
	{
        #region Constants

        public const String CubeDriverClassName = "DORLERIA.Drivers.CUBE.CubeRepositoryDriver";
        public const String CubeNotificationClassName = "DORLERIA.Drivers.CUBE.CubeNotificationDriver";
        public const String CubeLockingServiceClassName = "DORLERIA.Drivers.CUBE.CubeLockingDriver";
		#endregion

		#region Properties

		/// <summary>
		/// Return true if this is a verbose object.
		/// </summary>
		private static Boolean Verbose => Common.ClassTrace.IsTraceEnabled(typeof(RepositoryDriverFactory));
		#endregion

		#region Methods

		/// <summary>
		/// Only notification and locking services get their own driver classes; every other type
		/// maps to the main driver.
		/// </summary>
		public static String GetDriverClassName(Type iftype)
        {
			return (iftype == typeof(INotificationService)) 
				? CubeNotificationClassName
				: (iftype == typeof(IDistributedLockingService))
					? CubeLockingServiceClassName
					: CubeDriverClassName;
        }

		/// <summary>
		/// Create a new driver instance for a given repository route.
		/// </summary>
		public static void CreateDriverObject<T>(out T result, RepositoryDriverParameters argument) where T : class
		{
			/// Transliterate generic type requests.
			result = (T)CreateDriverObject(typeof(T) , argument);
		}

		/// <summary>
		/// Creates a new driver instance for a reposiotry locator.
		/// </summary>
		public static Object CreateDriverObject(Type dtype, RepositoryDriverParameters argument)
		{
			// The location is normalised before parsing, so an unparsable value throws
			// UriFormatException here.
			var uri = new Uri(RepositoryUriValidator.NormalizeRepositoryURI(argument.Location));
			Object result;

			String driverclassname = GetDriverClassName(dtype);
			// Lower-cased so scheme matching ignores case.
			String scheme = uri.Scheme.ToLowerInvariant();

			// All supported schemes use the same driver family; any other scheme throws
			// NotSupportedException.
			switch (scheme)
			{
				case "http":
				case "https":
				case "crrp":
				case "cuty":
				{
					result = CreateCubeDriver(argument , driverclassname);
					break;
				}

				default:
				{
					throw new NotSupportedException("E4366-12: DORLERIA repository scheme " + scheme.Quote() + " was not supported.");
				}
			}

			if (Verbose) Log.Create(LogSeverity.Debug).WithHeader("M4913-02: CUBE repository " + argument.Location.Quote() + " driver [" + result + "] created:")
				.WithFormattedData(new
				{
					Driver = driverclassname,
					ResolvedUri = argument.Location,
					Username = argument.Security?.UserName,
				})
				.Submit();

			return result;
		}

		/// <summary>
		/// Returns the asynchronous notification service for a repository instance.
		/// </summary>
		public static System.Threading.Tasks.Task<Object> GetNotificationService(IRepositoryLocator locator, global::Security.Context.ISecurityContext security)
		{
			var param = new RepositoryDriverParameters();
			param.Location = locator.SelectedLocation;
			param.Security = security;

			CreateDriverObject(out INotificationService service , param);

			// The driver is created synchronously and wrapped in a completed task.
			return System.Threading.Tasks.Task.FromResult((Object)service);
		}

		private static IServiceProvider CreateCubeDriver(RepositoryDriverParameters argument , String classname)
		{
			/// Resolve the driver type through late binding. This does require that the driver be loaded.
			if (!PartialTypeResolver.TryResolve(classname, null , out var dtype))
			{
				throw new NotSupportedException("E4366-14: DORLERIA driver implementation [" + classname + "] unavailable.");
			};

			/// Verify that the resulting object is a service provider.
			if (!(Activator.CreateInstance(dtype , argument) is IServiceProvider result))
			{
				throw new ArgumentException("E4366-14: DORLERIA driver implementation [" + classname + "] does not support service provider.");
			}

			return result;
		}
		#endregion
	}
}
