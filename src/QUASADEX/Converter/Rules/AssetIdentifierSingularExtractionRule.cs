/*
 * Resolves an asset identifier to exactly one value by running a GetCommand on the execution
 * target.
 */
using System;
using QUASADEX.Commands.Asset;
using QUASADEX.Interfaces;
using QUASADEX.Extensions;

namespace QUASADEX.Converter.Rules
{
    public class AssetIdentifierSingularExtractionRule : AConversionRule<IAssetIdentifier>
    {
		#region fields
		private readonly bool _optional;
		#endregion

		#region properties
		/// <summary>
		/// An optional rule tells the base class that a null result is acceptable, matching the
		/// null returned below for an empty lookup.
		/// </summary>
		public override bool AllowNullResult => _optional;
		#endregion

		#region constructors/destructors
		public AssetIdentifierSingularExtractionRule(bool optional = false)
		{
			_optional = optional;
		}
		#endregion

		#region method
		protected override object OnApplyA(IExecutionContext ec, IAssetIdentifier id)
		{
			// A null context is reported before any command is built.
			ec = ec ?? throw new ArgumentException("E2542-19: asset identifier extraction rule requires execution-context.");
			object result;
			GetCommand getAssetCommand = new GetCommand(id, true);
			object[] values = ec.Target.ExecuteExtract<object[]>(getAssetCommand);

			// Zero values throw unless the rule is optional, while more than one value throws even
			// when optional.
			if (values.Length == 0)
			{
				if (!_optional)
					throw new ArgumentException("E2834-05: asset identifier " + id + " does not refer to anything.");
				
				result = null;
			}
			else if (values.Length > 1)
			{
				throw new ArgumentException("E2834-04: asset identifier " + id + " conversion requires single value.");
			}
			else
			{
				result = values[0];
			}

			return result;
		}
		#endregion
	}
}
