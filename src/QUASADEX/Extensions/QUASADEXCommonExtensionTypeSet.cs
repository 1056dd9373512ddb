/*
 * Lists extension classes as Type objects through an ITypeSet whose GetTypes method is an
 * iterator. Nothing runs until a caller enumerates it, and each new enumeration replays the same
 * fixed sequence from the start, so the set keeps no state between calls. The class has no access
 * modifier, so it is internal to its assembly.
 */
namespace QUASADEX.Extensions
{
	using System;
	using System.Collections.Generic;
	using Common;
	using QUASADEX.Commands;
	using static QUASADEX.Converter.CommonConverters;
	using QUASADEX.Interfaces;

	class QUASADEXCommonExtensionTypeSet : ITypeSet
	{
		/// <summary>
		/// Produces the set of all extension type that must be registered before the session opens.
		/// </summary>
		/// <returns>The required set of extension types.</returns>
		public IEnumerable<Type> GetTypes()
		{
			// The yields are grouped: execution target extensions, then database handle, execution
			// context, namespace handle, asset identifier and general helper classes. Callers
			// receive the types in exactly this order.
			yield return typeof(IExecutionTargetConfigurationExtensions);
			yield return typeof(IExecutionTargetIdentityExtensions);
			yield return typeof(IExecutionTargetContentTypeExtensions);
			yield return typeof(IExecutionTargetPlatformExtensions);
			yield return typeof(IExecutionTargetWebExtensions);
			yield return typeof(IExecutionTargetStorageExtensions);
			yield return typeof(IExecutionTargetNotificationExtensions);
			yield return typeof(IExecutionTargetTrustExtensions);
			yield return typeof(IExecutionTargetUriExtensions);
			yield return typeof(IExecutionTargetNamespaceExtensions);
			yield return typeof(IExecutionTargetDeploymentExtensions);
			yield return typeof(IExecutionTargetParserExtensions);
			yield return typeof(IExecutionTargetDiagnosticExtensions);
			yield return typeof(IExecutionTargetCubeExtensions);
			yield return typeof(IExecutionTargetAuthenticationExtensions);
			yield return typeof(IExecutionTargetRouterExtensions);
			yield return typeof(IExecutionTargetTrustExtensions);

			yield return typeof(IDatabaseHandleExtensions);

			yield return typeof(IExecutionContextExtensions);
			yield return typeof(IExecutionContextIdentityExtensions);
			yield return typeof(IExecutionContextNamespaceExtensions);
			yield return typeof(IExecutionContextParameterExtensions);
			yield return typeof(IExecutionContextTargetExtensions);
			yield return typeof(IExecutionContextTrustExtensions);
		
			yield return typeof(INamespaceHandleChangeExtensions);
			yield return typeof(INamespaceHandleNamespaceExtensions);
			yield return typeof(INamespaceHandleDeploymentExtensions);

			yield return typeof(IAssetIdentifierExtensions);

			// Several of these classes extend command messages, credential results, binary
			// identifier ranges and content specifiers through static methods.
			yield return typeof(CommandExtensions);
			yield return typeof(PackageExtensions);
			yield return typeof(NameValueDictionaryExtensions);
			yield return typeof(CredentialConverterExtensions);
			yield return typeof(BinaryIdentifierRangeExtensions);
			yield return typeof(QUASADEXNodeServiceLevelExtensions);
			// Adding a new extension class to this set means adding another yield here; a class
			// that is not yielded is not part of the set.
			yield return typeof(ContentSpecifierExtensions);
		}
	}
}
