/*
 * Converts an asset identifier into a value of type R by asking the execution target; when TryGet
 * reports failure a ControllerConversionException naming R is thrown, so an unassigned result is
 * never returned.
 */
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;

namespace QUASADEX.Converter.Rules
{
    /// <summary>
    /// The asset-identifier conversion rule.
    /// </summary>
    public class AssetIdentifierToRConversionRule<R> : ARConversionRule<IAssetIdentifier, R>
    {
		#region methods
		protected override R OnApplyAR(IExecutionContext ec, IAssetIdentifier argument)
		{
			R result;

			if (!ec.Target.TryGet<R>(argument, out result))
			{
				throw new ControllerConversionException(this, argument, typeof(R));
			}

			return result;
		}
		#endregion
	}
}
