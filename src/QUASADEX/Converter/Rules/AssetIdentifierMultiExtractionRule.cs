/*
 * Extracts one asset from those assigned to an identifier, choosing by a preference-ordered list
 * of types fixed at construction. Each candidate type is tested against the assets, and asset
 * types that fail a test are collected only for the error message.
 */
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.RuntimeTypes;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using Common;

namespace QUASADEX.Converter.Rules
{
    public class AssetIdentifierMultiExtractionRule : AConversionRule<IAssetIdentifier> 
	{
		#region methods
		protected override object OnApplyA(IExecutionContext ec, IAssetIdentifier id)
		{
			object result = null;
			object[] assets = null;
			assets = ec.Target.GetAssets(id);

			// No assets at all fails before any type is tested.
			if (!assets.Any())
			{
				throw new AssetExtractionException("E2201-11: asset identifier " + id + " had no values assigned, extraction failed.");
            }

			result = null;
			HashSet<Type> limit = null;

			// The inner break stops at the first match for a type and the outer loop then stops; the
			// first type with a match wins.
			foreach (Type type in _types)
			{
				foreach (object _asset in assets)
				{
					Type atype = _asset.GetType();

					// Example: with preferred types [A, B] and assets of types X and B, A matches
					// neither and records X and B in limit; B then matches and that asset is
					// returned.
					if (type.IsAssignableFrom(atype))
					{
						result = _asset;
						break;
					}
					else
					{
						limit = limit ?? new HashSet<Type>();
						limit.Add(atype);
					}
				}

				if (result != null)
				{
					break;
				}
			}

			if (result == null)
			{
				throw new AssetExtractionException("E2172-06: asset " + id + " does not contain any of (" + _types.Select(e => e.Name.SQLIDQuote()).ToSeparatorList() + ") found [" + limit?.ToSeparatorList() + "].");
			}

			return result;
		}
		#endregion

		#region constructors/destructors
		public AssetIdentifierMultiExtractionRule(IEnumerable<Type> types)
		{
			// The types are copied into an array, so later changes to the caller's sequence have
			// no effect; null or empty input fails at construction rather than on first use.
			types = types ?? throw new ArgumentNullException();
			_types = types.ToArray();

			if (!_types.Any())
			{
				throw new ArgumentException("E2171-01: asset identifier extraction rule requires non-empty type collection.");
			}
		}
		#endregion

		private readonly Type[] _types;
	}
}
