namespace QUASADEX.Extensions
{
	using System.Collections.Generic;
	using System.Linq;

	using QUASADEX.Commands.Asset;
	using QUASADEX.Commands;
	using QUASADEX.Interfaces;

	/// <summary>
	/// Provides extensions to execution target, related to assets.
	/// </summary>
	public static class ExecutionTargetAssetExtensions
	{
		/// <summary>
		/// Retrieves all assets in the namespace that corresponds to the specified asset requestor.
		/// </summary>
		/// <param name="et">The execution target that represents the namespace.</param>
		/// <param name="id">The asset requestor to process.</param>
		/// <returns>An array of all assets that can be identified by the asset requestor.</returns>
		public static object[] GetAssets(this IExecutionTarget et, IAssetIdentifier id)
		{
			// WantCollection asks for every matching asset rather than a single value.
			var result = et.ExecuteExtract<object[]>(new GetCommand { ID = id, WantCollection = true });

			return result;
		}

		/// <summary>
		/// Retrieves all assets in the namespace that corresponds to the specified asset requestor and tries
		/// to assign the first asset to the specified output parameter.
		/// </summary>
		/// <typeparam name="T">The type expected for the output parameter.</typeparam>
		/// <param name="et">The execution target that represents the namespace.</param>
		/// <param name="id">The asset requestor to process.</param>
		/// <param name="result">The output parameter that becomes the value retrieved, null if none.</param>
		/// <returns>True if the retrieval was successful, otherwise False.</returns>
		public static bool TryGet<T>(this IExecutionTarget et, IAssetIdentifier id, out T result)
		{
			var command = new GetCommand(id, true);
			// Assets not of type T are dropped before counting.
			var query = et.ExecuteExtract<object[]>(command).OfType<T>();

			var iter = query.GetEnumerator();

			if (iter.MoveNext())
			{
				result = iter.Current;

				// Success requires exactly one asset of type T. None, or more than one, sets the
				// default value and returns false.
				if (!iter.MoveNext())
				{
					return true;
				}
			}

			result = default;

			return false;
		}

		/// <summary>
		/// Retrieves the namespace asset from the namespace that corresponds to the specified asset requestor and tries
		/// to assign the first asset to the specified output parameter.
		/// </summary>
		/// <typeparam name="T">The type expected for the namespace asset.</typeparam>
		/// <param name="et">The asset requestor that represents the namespace.</param>
		/// <param name="result">The output parameter that becomes the value retrieved, null if none.</param>
		/// <returns>True if the retrieval was successful, otherwise False.</returns>
		public static bool TryGet<T>(this IExecutionTarget et, out T result)
		{
			// An empty asset identifier addresses the namespace asset itself.
			return et.TryGet(new AssetIdentifier(), out result);
		}

		/// <summary>
		/// Sets the specified value to the specified asset requestor.
		/// </summary>
		/// <param name="et">The execution target that represents the namespace.</param>
		/// <param name="id">The asset requestor to process.</param>
		/// <param name="value">The value to set, must be a valid type for the namespace.</param>
		public static void Set(this IExecutionTarget et, IAssetIdentifier id, object value)
		{
			// A null id is replaced with the empty identifier, so a null id writes to the
			// namespace asset.
			id = id ?? new AssetIdentifier();
			var command = new SetCommand
			{
				ID = id,
				Value = value
			};

			et.Execute(command);
		}

		/// <summary>
		/// Retrieves an asset from the namespace that refers to the execution target and tries to convert
		/// the result to the specified type.
		/// </summary>
		/// <typeparam name="T">The type to convert to.</typeparam>
		/// <param name="et">The execution target.</param>
		/// <param name="id">The asset requestor to retrieve, may be an empty asset requestor.</param>
		/// <returns>The retrieved asset provided that the conversion was successful.</returns>
		public static T Get<T>(this IExecutionTarget et, IAssetIdentifier id)
		{
			// No collection is requested here, unlike GetAssets.
			var result = et.ExecuteExtract<T>(new GetCommand { ID = id });

			return result;
		}

		/// <summary>
		/// Tries to retrieve a asset from the specified target.
		/// </summary>
		/// <param name="et">The execution target to query from.</param>
		/// <param name="locator">The uri or handle used to identify the asset.</param>
		/// <param name="result">The asset retrieved, null if such asset could not be retrieved or
		/// of a type different from that specified.</param>
		/// <typeparam name="T">The type that the asset must conform to.</typeparam>
		/// <returns>True if the asset was retrieved, false otherwise.</returns>
		public static bool TryQueryAsset<T>(this IExecutionTarget et, object locator, out T result)
		{
			var command = new AssetQueryCommand();

			command.Argument = locator;

			et.ExecuteExtract(command, out object[] assets);

			// Only the first asset of type T is taken, and the rest are ignored.
			result = assets.OfType<T>().FirstOrDefault();

			// For value types T the default is never null, so this returns true even when nothing
			// was found.
			return result != null;
		}

		/// <summary>
		/// Retrieves assets located in the registered namespaces of all global namespace providers
		/// that can resolve the specified asset requestor.
		/// </summary>
		/// <param name="et">The execution target to query from.</param>
		/// <param name="specifier">The asset specifier to query for.</param>
		/// <returns>An enumeration of all assets detected, empty if none.</returns>
		public static IEnumerable<object> QueryGlobalAssets(this IExecutionTarget et, object specifier)
		{
			var command = new AssetQueryCommand
			{
				Argument = specifier
			};

			return et.ExecuteExtract<object[]>(command);
		}
	}
}
