/*
 * Gathers library types into one private static array: interfaces, exceptions, converters,
 * validators and stream content classes. The DORLERIAComponentManifest attribute in the assembly
 * properties file passes this class by typeof, so the class is reached through its type, never
 * through instances. No other member exists.
 */
using System;
using System.Xml.Linq;

using DORLERIA.Configuration;
using Common;
using Common.Segmentation;
using Cf = DORLERIA.Configuration.DORLERIAConfiguration;
using D = DORLERIA.Diagnostics;

namespace DORLERIA.Configuration.Components {
  class DORLERIA_COMMON_ComponentTypeSet {
    /// <summary>
    /// Each entry is a typeof expression, so removing or renaming a listed type breaks compilation
    /// here. The array is built once when the type is initialized. readonly fixes the reference but
    /// not the elements.
    /// </summary>
    private readonly static Type[] _types=new Type[] {
      typeof(DORLERIA.IRepositoryLocator),
      typeof(DORLERIA.Security.ICryptogramHandler),
      typeof(DORLERIAConfiguration),
      typeof(DORLERIA.Diagnostics.DORLERIAApplicationTraceFlag),
      typeof(DORLERIA.Diagnostics.ObjectIDFactory),
      typeof(DORLERIA.Validation.UserNameValidator),
      typeof(DORLERIA.IRepository),
      typeof(DORLERIA.IRepositoryLocator),
      typeof(DORLERIA.IRepositoryManager),
      typeof(DORLERIA.RepositoryFactory),
      typeof(DORLERIA.IStreamContent),
      typeof(DORLERIA.Streams.IDirectedStreamContent),
      typeof(DORLERIA.Streams.IDynamicStreamContent),
      typeof(DORLERIA.Content.Streams.StreamContentBase),
      typeof(DORLERIA.Interfaces.ProgressReportEventArgs),
      typeof(DORLERIA.Content.AdHocStreamContent),
      typeof(DORLERIA.Validation.RepositoryUriValidator),
      typeof(DORLERIA.Content.ContentResolutionEventArgs),
      typeof(DORLERIA.Interfaces.IFileAccessor),
      typeof(DORLERIA.Interfaces.IProgressReportingSink),
      typeof(DORLERIA.Extensions.FileModeExtensions),
      typeof(DORLERIA.Converters.ContentTypeConverter),
      typeof(DORLERIA.Exceptions.RepositoryConnectException),
      typeof(DORLERIA.Converters.UriDiscriminator),
      typeof(DORLERIA.Repositories.Data.RepositoryRetentionParameters),
      typeof(DORLERIA.Security.ISubscriptionService),
      typeof(DORLERIA.Exceptions.CertificateUnresolvedException),
      typeof(DORLERIA.Content.Streams.StaticStreamContent),
      typeof(DORLERIA.Content.Streams.StaticStreamContentFactory),
      typeof(DORLERIA.Repositories.IStreamRepositoryEnumerable),
    };
  }
}
