/*
 * Wraps an AssetDataCollection as an asset store source that reports a JSON content type and an
 * AssetStoreSourceStereoType kind. Deserialize parses text with a CJSerializer built from the
 * execution context's target and accepts only an AssetDataCollection result.
 */
using System;
using QUASADEX.Commands.Asset;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes;
using Common;

namespace QUASADEX.Serialization.Assets
{
	public class AssetStoreSource : IAssetStoreSource, IObjectWithStereoType
	{
		public AssetDataCollection Data { get; private set; }

		public string ContentType => "application/json";

		/// <summary>
		/// Internal, so outside callers get instances through Deserialize.
		/// </summary>
		internal AssetStoreSource(AssetDataCollection data)
		{
			Data = data;
		}

		public StereoType GetKind()
		{
			return new AssetStoreSourceStereoType();
		}

		public static AssetStoreSource Deserialize(IExecutionContext ec, string text)
		{
			// Anything other than an AssetDataCollection, including null, throws below.
			var o = new CJSerializer(ec.Target).Deserialize(text);
			if (o is AssetDataCollection) return new AssetStoreSource((AssetDataCollection)o);
			else throw new ArgumentException($"unable to construct asset store data from [{o}].");
		}
	}
}
