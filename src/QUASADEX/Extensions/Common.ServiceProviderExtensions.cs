/*
 * Extension methods for namespace handles, publication records and descriptors, security
 * principals, trust collections, qualifiers, path specifiers and syntax dictionaries. Most
 * namespace and principal helpers fill in a command object and run it through the handle's Target
 * with Execute or ExecuteExtract, so the command processor does the actual work. The publication
 * helpers instead filter the record's Items by element type, and where an element may repeat, the
 * choice between first and last match decides which one wins. Path helpers rely on
 * ValidateNormalized, which guarantees a handle root and a string-array path before they cast or
 * slice it.
 */
namespace QUASADEX.Extensions {
	using DORLERIA;
	using DORLERIA.Changes;
	using DORLERIA.Extensions;
	using DORLERIA.Namespaces;
	using QUASADEX.Commands;
	using QUASADEX.Commands.Namespace;
	using QUASADEX.Converter;
	using QUASADEX.Exceptions;
	using QUASADEX.Interfaces;
	using Common;
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;

	using Security;

	public static class INamespaceHandleChangeExtensions {
		public static Change GetStats(this INamespaceHandle handle, IEnumerable<string> subpath = null) {
			IEnumerable<string> path = handle.Path;
			// Union keeps handle.Path and then adds only those subpath segments not already
			// present, so ["a","b"] with ["a","c"] yields ["a","b","c"].
			path = subpath == null ? path : path.Union(subpath);
			return handle.GetService<INamespaceIO>().GetStats(path);
		}

		public static ChangeSet GetSnapshot(this INamespaceHandle handle, bool includedeleted = false) {
			return handle.GetService<INamespaceIO>().GetSnapshot(handle.Path, includedeleted: includedeleted);
		}

		public static ChangeSet GetChildren(this INamespaceHandle handle) {
			return handle.GetService<INamespaceIO>().GetChildren(handle.Path);
		}

		public static ChangeSet GetHistory(this INamespaceHandle handle) {
			var readargs = new DORLERIA.Interfaces.ReadOptions {
				Path = handle.Path,
				IncludeHistory = true
			};
			return handle.GetService<INamespaceIO>().Read(readargs);
		}

		public static long GetFileSize(this INamespaceHandle handle) {
			DORLERIA.IStreamContent? content = null;
			// -1 is returned whenever the stats are null, the content is not stream content, or
			// the content carries no FileSize.
			long size = -1;
			var change = GetStats(handle);

			if (change?.Content is DORLERIA.IStreamContent sc &&
				sc.FileSize.HasValue) {
				content = sc;
			}
			if (content != null) {
				size = content.FileSize!.Value;
			}

			return size;
		}


		public static ChangeSet Write(this INamespaceHandle handle, ChangeSet cset, bool relative, DORLERIA.Interfaces.ITransferContext? tc = null) {
			NamespaceChangeWriteCommand wcmd = new NamespaceChangeWriteCommand();
			wcmd.Destination = handle;
			wcmd.ChangeSet = cset;
			wcmd.Relative = relative;
			wcmd.TransferContext = tc;
			// The write command targets this handle; relative is passed through unchanged to
			// decide how the change set's paths are applied.
			return handle.Target.ExecuteExtract<ChangeSet>(wcmd)!;
		}

		public static DORLERIA.INamespaceIO GetIO(this INamespaceHandle handle) {
			return handle.GetService<DORLERIA.INamespaceIO>();
		}

		public static INamespaceNode GetNode(this INamespaceHandle handle) {
			return handle.GetService<INamespaceNode>();
		}

		public static bool IsLocalFileSystem(this INamespaceHandle handle) {
			// A handle counts as local only when its IO service implements
			// ILocalFileSystemNamespace; GetContainer and GetName use this to fall back to URI
			// arithmetic.
			return handle.GetIO() is DORLERIA.Interfaces.ILocalFileSystemNamespace;
		}
	}
}

namespace QUASADEX.Extensions {
	using DORLERIA.Changes;
	using QUASADEX.Interfaces;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;

	


	public static class INamespaceHandleDeploymentExtensions {
		
		
		/// <summary>
		/// Only the first attached package object is returned; null when none is attached.
		/// </summary>
		public static IPackageObject? GetAssociatedPackage(this INamespaceHandle handle) {
			return handle.Attachments.OfType<IPackageObject>().FirstOrDefault();
		}
	}
}

namespace QUASADEX.Extensions {
	using QUASADEX.Commands.Namespace;
	using QUASADEX.Exceptions;
	using QUASADEX.Interfaces;
	using QUASADEX.StereoTypes;
	using Common;
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;

	public static class INamespaceHandleNamespaceExtensions {
		
		public static NamespacePathSpecifier? GetContainerSpecifier(this INamespaceHandle handle) {
			// ValidateNormalized guarantees Path is a string[], which makes the cast below valid.
			var spec = handle.GetRightSpecifier().ValidateNormalized();
			
			string[] path = (string[])spec.Path;
			// Drops the last segment, so ["a","b","c"] becomes ["a","b"]; a handle with an empty
			// path has no container specifier and yields null.
			if(path.Length > 0) {
				spec.Path = path.Take(path.Length - 1).ToArray();
			} else {
				spec = null;
			}
			return spec;
		}

        

        public static NamespacePathSpecifier GetLeftSpecifier(this INamespaceHandle handle, IEnumerable<string>? suffix = null) {
			var spec = handle.GetRightSpecifier().ValidateNormalized();
			// A null suffix leaves the path unchanged; otherwise the suffix segments are appended,
			// so ["a"] plus ["b","c"] gives ["a","b","c"].
			spec.Path = ((string[])spec.Path).Concat(suffix ?? new string[] { }).ToArray();
			return spec;
		}

		public static string GetLocalPath(this INamespaceHandle handle) {
			string? localpath;

            Uri uri = new Uri(handle.URI);

            // Only file URIs map to a local path; any other scheme throws instead of returning a
            // guess.
            if (!"file".Equals(uri.Scheme)) {
				throw new System.ArgumentException("E2619-28: URI scheme " + uri.Scheme.Quote() + " does not resolve to a local path.");
			}
            localpath = uri.LocalPath;
			localpath = localpath.TrimEnd('/', '\\');

			return localpath;
		}
		public static INamespaceHandle? GetContainer(this INamespaceHandle handle) {
			INamespaceHandle? container = null;
			var locator = handle.GetContainerSpecifier();

			// A null locator means the handle sits at the root of its namespace; only a local file
			// system can then step above it through its URI.
			if(locator == null) {
				if (handle.IsLocalFileSystem()) {
					try {
					string uri = handle.URI;
						uri = uri.TrimEnd('/');
						uri = new Uri(new Uri(uri.TrimEnd('/')), ".").ToString();
						uri = uri.TrimEnd('/');
						locator = new NamespacePathSpecifier {
							Root = uri
						};
					} catch(UriFormatException) {
						// A URI that cannot be parsed leaves the locator null, so the method
						// returns null rather than throwing.
						locator = null;
					}
				} else {
					throw new NamespaceTraverseException("E2030-04: namespace handle [" + handle + "] does not have a parent; unable to derive container.");
				}
			}

			if (locator != null) {
				// OpenAlways is set so the open command is asked for a handle for the container in
				// every case.
				container = handle.Target.ExecuteExtract<INamespaceHandle>(
					new NamespaceOpenCommand {
						Locator = locator,
						OpenAlways = true
					});
			}
			return container;
		}

		public static INamespaceHandle? GetChild(this INamespaceHandle handle, params string[] args) {
			INamespaceHandle? child = null;
			// The child path is built from all args combined and re-parsed, rooted at this handle
			// rather than at its URI.
			var cmd = new NamespaceOpenCommand {
				OpenAlways = true,
				Locator = new NamespacePathSpecifier {
					Root = handle,
					Path = PathBuilder.Parse(PathBuilder.Combine(args))
				}
			};
			handle.Target.ExecuteExtract(cmd, out child);

			return child;
		}

		public static INamespaceHandle? CreateDirectory(this INamespaceHandle handle, params string[] names) {
			INamespaceHandle? child;

			// names is taken as a path relative to this handle; the created directory's handle is
			// extracted from the command result.
			NamespaceDirectoryCreateCommand cmd = new NamespaceDirectoryCreateCommand {
				Container = new NamespacePathSpecifier(handle, names)
			};
			child = handle.Target.ExecuteExtract<INamespaceHandle>(cmd);

			return child;
		}

		public static void Delete(this INamespaceHandle handle, string relpath) {
			// Silent is set on the delete command, and the target is a path specifier for relpath
			// relative to this handle.
			NamespaceDeleteCommand cmd = new NamespaceDeleteCommand {
				Silent = true
			};
			cmd.Arguments.Add(new NamespacePathSpecifier(handle, relpath));
			handle.Target.Execute(cmd);
		}

		public static string? GetName(this INamespaceHandle handle) {
			string? name = handle.Path.LastOrDefault();
			
			// With no path segments, a local handle falls back to the last segment of its URI;
			// other handles return null.
			if(name == null) {
				if(handle.IsLocalFileSystem()) {
					Uri uri = new Uri(handle.URI);

					name = uri.Segments.LastOrDefault();
				}
			}
			return name;
		}

		


		public static Stream OpenStream(this INamespaceHandle handle, StreamOpenMode? openmode = null, bool suppressdisposal = false) {
			Stream stream;
			var cmd = new NamespaceFileReadCommand();
			cmd.Location = handle;
			cmd.OpenMode = openmode;
			// openmode may stay null and suppressdisposal is passed as given; both are left for
			// the read command to interpret.
			cmd.SuppressDisposal = suppressdisposal;
			handle.Target.ExecuteExtract<Stream>(cmd, out stream);
			
			return stream;
		}

		public static string GetTitle(this INamespaceHandle handle) {
			// Precedence is display name, then last path segment, then the raw URI.
			if(handle is IObjectWithDisplayName dn) {
				return dn.DisplayName;
			} 
			if(handle.Path.Any()) {
				return handle.Path.Last();
			} 
				
			return handle.URI;
			
		}

		public static void WriteStream(this INamespaceHandle handle, Stream stream) {
			handle.Target.Execute(
					new NamespaceFileWriteCommand {
						Location = handle,
						Content = stream,
						ReplaceExisting = true
					}
			);

		}

		public static void WriteStream(this INamespaceHandle handle, string relativepath, Stream stream) {
			handle.Target.Execute(
					new NamespaceFileWriteCommand {
						Location = new NamespacePathSpecifier(handle, relativepath),
						Content = stream,
						ReplaceExisting = true
					}
			);

		}

		public static byte[] GetNamespaceChecksumBytes(this INamespaceHandle handle) {
			var chksum = handle.Target.ExecuteExtract<QUASADEX.Commands.Namespace.NamespaceChecksumResult>(
					new QUASADEX.Commands.Namespace.NamespaceChecksumCommand {Location=handle}
			);

			// Only the raw digest bytes of the checksum result are returned.
			return chksum.Digest.Data;
		}
	}
}



namespace QUASADEX.Extensions {
	using static QUASADEX.Converter.CommonConverters;
	using QUASADEX.Exceptions;
	using QUASADEX.Interfaces;
	using QUASADEX.Interfaces.Converter;
	using QUASADEX.Language.Syntax;
	using QUASADEX.Publication;
	using QUASADEX.Trust;
	using QUASADEX.Trust.Statements;
	using Common;
	using System.Collections.Generic;
	using System.Linq;

	using Security;
	using System;

	public static class IPublicationRecordExtensions {
		public static IEnumerable<SignerStatement> GetSignerStatements(this IReadOnlyPublicationRecord pr, IExecutionContext ec) {
			IEnumerable<SignerStatement> result;
			// When several trust annotations exist, the last one wins; without any, statements are
			// built from the record's signers.
			Publication.PublicationRecordTrustAnnotation? anno = pr.Items.OfType<Publication.PublicationRecordTrustAnnotation>().LastOrDefault();
			if(anno == null) {
				// Select is lazy, so GetSigners runs here but each statement is only created when
				// the result is enumerated.
				result = pr.GetSigners(ec).Select(signer => new PublicationSignerStatement(pr, signer));
			} else {
				result = anno.Trust.GetElements().OfType<SignerStatement>();
			}

			return result;
		}

		public static IEnumerable<string> GetSignerNames(this IReadOnlyPublicationRecord pr) {
			int count = 0;

			// Signatures whose signer is not an identity reference are skipped and not counted.
			foreach(Commands.Publication.PublicationSignatureElement signature in pr.Items.OfType<Commands.Publication.PublicationSignatureElement>()) {
                if (signature.Signer is IIdentityReference idref) {
					++count;
					yield return idref.QualifiedName;
                }
            }
			// "anonymous" is produced only when no signature yielded a name, so it never appears
			// alongside real signer names.
			if(count == 0) {
				yield return "anonymous";
			}
		}

		public static IEnumerable<string> GetQualifiedNames(this IReadOnlyPublicationRecord pr) {
			foreach(Commands.Publication.QualifiedNameElement qne in pr.Items.OfType<Commands.Publication.QualifiedNameElement>()) {
				// Each qualified-name element may expand to several strings; all are yielded in
				// element order.
				foreach(string name in QualifierConverter.ConvertToString(qne.Name)) {
					yield return name;
				}
			}
		}

		public static IEnumerable<object?> GetStereoTypes(this IReadOnlyPublicationRecord pr) {
			// Status values are returned as they are, which may include values that are not
			// StereoType instances.
			return pr.Items.OfType<Commands.Publication.StereoTypeElement>().Select(e => e.Status);
		}
		public static IEnumerable<T> GetStereoTypes<T>(this Commands.Publication.PublicationDescriptor descriptor) {
			// Unlike the record overload, values are filtered to T and materialized into a list.
			return descriptor.Items.OfType<Commands.Publication.StereoTypeElement>().Select(e => e.Status).OfType<T>().ToList();
		}

		public static string GetTitleText(this IReadOnlyPublicationRecord pr) {
			string? title;

			Commands.Publication.TitleElement? te = pr.Items.OfType<Commands.Publication.TitleElement>().FirstOrDefault();
			// A title element takes priority over qualified names.
			if (te != null) {
				IContentConverter conv = ObjectFactory.CreateInstance<IContentConverter>();
				title = conv.ConvertToString(null, te.Content);
			} else {
				title = pr.GetQualifiedNames().FirstOrDefault();
			}
			// Applies when there is no title and no qualified name, or when conversion returned
			// null: the untitled resource key is followed by the record's stereotype type names,
			// separated by spaces.
			title ??= "{PublicationUntitledPublication}" + pr.Items.OfType<Commands.Publication.StereoTypeElement>().Select(e => e.Status).OfType<StereoType>().Select(e => e.GetType().Name.ToResourceIdentifier()).ToSeparatorList(" ");

			return title;
		}

		public static object? GetAttribute(this IReadOnlyPublicationRecord pr, string key, bool optional = false) {
			// If the key occurs more than once, the last element wins; a present key with a null
			// value counts as missing.
			object? value = pr.Items.OfType<Commands.Publication.Elements.PublicationAttributeElement>().Where(e => e.Key == key).LastOrDefault()?.Value;

			if(value == null && !optional) {
				throw new PublicationAttributeMissingException("E2164-03: publication attribute " + key.Quote() + " was not found.");
			}

			return value;
		}

		public static object? GetAttribute(this Commands.Publication.PublicationDescriptor pd, string key, bool optional = false) {
			// Same lookup as the record overload, applied to a descriptor's items.
			object? value = pd.Items.OfType<Commands.Publication.Elements.PublicationAttributeElement>().Where(e => e.Key == key).LastOrDefault()?.Value;

			if(value == null && !optional) {
				throw new PublicationAttributeMissingException("E2551-07: publication attribute " + key.Quote() + " was not found.");

			}

			return value;
		}

		public static DateTime GetExpirationTime(this IReadOnlyPublicationRecord pr, string? kind = null) {
			return ObjectFactory.CreateInstance<IExpirationValidator>().GetExpirationTime(null,pr,kind);
		}


		public static Commands.BinaryIdentifier GetPublicationKey(this Commands.Publication.PublicationDescriptor descriptor) {
			// The identifier is cast with as, so an identifier of another type comes back as null.
			return PublicationConverter.ExtractPublicationKey(null, descriptor).Identifier as Commands.BinaryIdentifier;
		}

		public static Commands.BinaryIdentifier? ExtractLogicalContentKey(this Commands.Publication.PublicationDescriptor descriptor, string? scope = null) {
			// Without a scope, the conversation scope is used; the first element with that scope
			// and a binary identifier is returned, otherwise null.
			scope ??= "quasadex:conversation";
			return descriptor.Items.OfType<Commands.Publication.Elements.LogicalContentKeyElement>().Where(e => e.Scope == scope).Select(e => e.Identifier).OfType<Commands.BinaryIdentifier>().FirstOrDefault();
		}

	}

}




namespace QUASADEX.Extensions {
    using QUASADEX.Commands;
	using QUASADEX.Commands.Content;
	using QUASADEX.Commands.Content.Specifiers;
	using QUASADEX.Commands.Identity;
	using QUASADEX.Commands.Publication;
	using QUASADEX.Commands.Security;
	using QUASADEX.ContentTypes.Security;
	using QUASADEX.Converter;
	using QUASADEX.Exceptions;
	using QUASADEX.Interfaces;
	using QUASADEX.StereoTypes;
	using QUASADEX.Trust;
	using Common;
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;

	using global::Security;
	using DORLERIA.Changes;
	using DORLERIA;

	public static class ISecurityPrincipalExtensionsQUASADEX {
		public static BinaryContentSpecifier GetCertificateContent(this ISecurityPrincipal principal) {
			BinaryContentSpecifier bspec;
			// A null principal and a principal without a certificate both end in the
			// ArgumentException below.
			ICertificate? cert = principal?.Certificate;
			if (cert != null) {
				bspec = new BinaryContentSpecifier { ContentType = new ECICertificateContentType(), Data = cert.GetBytes() };
			} else {
				throw new ArgumentException("E3606-07: principal certificate required.");
			}
			return bspec;
		}

		public static IIdentityReference GetIdentityReference(this ISecurityPrincipal principal, PrincipalReferenceKind kind = PrincipalReferenceKind.Default) {
			return principal.GetService<IPrincipalReferenceSource>().GetIdentityReference(kind);
		}

		public static string? GetHandleDebugLineName(this ISecurityPrincipal principal) {
			// A principal handle's own DebugLineName is preferred over the general debug name.
			if(principal is IPrincipalHandle hsp) {
				return hsp.DebugLineName;
			}
			return principal.GetDebugLineName();
		}

		public static bool IsFresh(this ISecurityPrincipal principal) {
			// A principal with no trust service is reported as not fresh.
			if(principal.TryGetService(out IPrincipalTrust? trust)) {
				return trust.IsFresh;
			}
			return false;
		}

		public static ServiceLocator GetPrincipalService(this ISecurityPrincipal parg, ServiceSpecifier service) {
			// The principal must be an IPrincipalHandle; any other principal fails this cast with
			// InvalidCastException.
			IPrincipalHandle principal = (IPrincipalHandle)parg;
			ServiceLocator locator;

			IdentityServiceInquiryCommand cmd = new IdentityServiceInquiryCommand {
				Identity = principal,
				Service = service
			};

			// The inquiry runs on the principal's own target, and the command is given the
			// principal as the identity and the requested service.
			principal.Target.ExecuteExtract(cmd, out locator);


			return locator;
		}
	}
}




namespace QUASADEX.Extensions {
	using QUASADEX.Commands.Namespace;
	using QUASADEX.Interfaces;
	using QUASADEX.Language.Syntax;
	using QUASADEX.StereoTypes;
	using Common;
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using QUASADEX.Trust.Statements;
	using QUASADEX.Trust;
	using QUASADEX.Exceptions;

	public static class ITrustCollectionExtensions {
		public static void AddPermission(this IDictionary<string, ITrustCollection> d, IExecutionContext ec, QUASADEX.Commands.Security.DomainAccessPermission p, Intent defaultintent) {
			string domain = p.Domain;
			ITrustCollection? tc;

			// Collections are grouped per domain and created on first use, so several permissions
			// for one domain share a collection.
			if(!d.TryGetValue(domain,out tc)) {
				tc = ObjectFactory.CreateInstance<ITrustCollection>();
				d.Add(domain, tc);
			}
			IPrincipalHandle prh;
			// The permission's own intent overrides the caller's default.
			Intent intent = p.Intent ?? defaultintent;
			
			prh = ObjectFactory.GetService<QUASADEX.Interfaces.Converter.ISecurityConverter>().ConvertToPrincipalHandle(ec, p.Subject);
			tc.Add(new QUASADEX.Trust.Statements.ExplicitTrustStatement(intent, prh));
		}

		public static bool QualifyAccept(this ITrustCollection collection, object subject, object intent) {
			// True only when qualification yields an AcceptStatement; any other statement or null
			// gives false.
			return collection.Qualify(subject, intent) is AcceptStatement;
		}
	}
}



namespace QUASADEX.Extensions {
	using System.Collections.Generic;
	using System.Linq;
	using QUASADEX.Language.Syntax;
	using Common;

	public static class KeyValuePairSyntaxExtension {
		public static IDictionary<string, string> ToStringDictionary(this IEnumerable<KeyValuePairSyntax> pairs) {
			var d = new Dictionary<string, string>();

			foreach(var pair in pairs) {
				// Values that are not strings are dropped; a repeated key keeps the last string
				// value.
				if(pair.Value is string) {
					d[pair.Key] = pair.Value as string;
				}
			}

			return d;
		}
	}
}



namespace QUASADEX.Extensions {
	using QUASADEX.Commands.Catalog;
	using static QUASADEX.Converter.CommonConverters;
	using Common;
	using System.Collections.Generic;

	public static class KeywordCollectionExtensions {
		public static IEnumerable<IQualifier> GetElements(this IQualifier q) {
			// Composite qualifiers are flattened recursively, so composite(a, composite(b, c))
			// yields a, b, c; a plain qualifier yields itself.
			if(q is ICompositeQualifier cq) {
				foreach(IQualifier q1 in cq.GetElements()) {
					foreach(IQualifier q2 in q1.GetElements()) {
						yield return q2;
					}
				}
			} else {
				yield return q;
			}
		}

		public static string ToDebugString(this IQualifier c) {
			return QualifierConverter.ConvertToDebugString(c);
		}

		public static string ToDisplayName(this IQualifier c) {
			return QualifierConverter.ConvertToString(c).ToSeparatorList(null);
		}

		public static IQualifier CombineURISequence(this IEnumerable<IQualifier> elements) {
			return QualifierConverter.CombineURISequence(elements);
		}
	}
}



namespace QUASADEX.Extensions {
	using QUASADEX.Commands;
	using QUASADEX.Commands.Namespace;
	using QUASADEX.Interfaces;
	using Common;
	using System.Linq;

	public static class NamespacePathSpecifierExtensions {
		public static NamespacePathSpecifier ValidateNormalized(this NamespacePathSpecifier argument) {
			// Only a handle root with a string-array or null path passes; every other shape
			// throws.
			if (argument.Root is INamespaceHandle) {
				if (argument.Path == null) {
					// A null path is replaced by a new specifier with an empty array and the
					// argument itself is left as it was.
					return new NamespacePathSpecifier() { Root = argument.Root, Path = new string[0] };
				}
				if (argument.Path is string[]) {
					// A string-array path returns the same instance, so callers that change Path
					// on the result also change the argument.
					return argument;
				}
			}
			throw new System.ArgumentException("Error E2030-05: a normalized path specifier is required.");
		}

		public static string ToDisplayPath(this NamespacePathSpecifier spec) {
            switch (spec.Path) {
				case string[] sarr:
					return sarr.ToPath();
				case string s:
					return s;
				case IAssetIdentifier ai:
					return ai.ToString();
				default:
					// Any other path type is shown via ToString, and a null path is shown as "/".
					return spec.Path?.ToString() ?? "/";
            }
		}
	}
}



namespace QUASADEX.Extensions {
	using QUASADEX.Language.Syntax;
	using Common;
	using System.Linq;
	using System.Collections.Generic;

	public static class NameValueDictionaryExtensions {
		public static T Get<T>(this NameValueDictionarySyntax? d, string key) {
			if( d != null) {
				// Returns the first pair with the key whose value is of type T; a null dictionary
				// or no match gives default(T).
				return d.Pairs.Where(e => e.Key == key).Select(e => e.Value).OfType<T>().FirstOrDefault();
			
			}
			return default(T);
		}
	}
}



namespace QUASADEX.Extensions {
	using QUASADEX.Operations;
	using Common;
	using System;
	using QUASADEX.Commands;
    using QUASADEX.Interfaces;
    using System.Collections;

    public static class OperationExtensions {
		public static T WithActor<T>(this T op, object actor) where T : CommandOperationBase{
			// The same instance is returned with its static type T, so calls can be chained
			// without a cast.
			op.SetActor(actor);
			return op;
		}
	}
}
