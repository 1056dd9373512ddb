namespace QUASADEX.Extensions
{
	using Common;

	using QUASADEX.Interfaces;

	/// <summary>
	/// Provides extract functions for deriving execution targets from asset requestors.
	/// </summary>
	public static class AssetRequestorConverter
	{
		/// <summary>
		/// Extracts the execution target from the second argument and compares this execution target
		/// with the argument the method is called on.
		/// </summary>
		/// <param name="which">The execution target to compare with.</param>
		/// <param name="argument">An object from which the execution target assoicated is to extract.</param>
		/// <param name="allowchild">Indicate that the execution target extracted from the second argument can be a direct child execution target.</param>
		/// <param name="allowdirect">Indicate that the execution target extracted from the second argument can be strickly the same as the first argument.</param>
		/// <returns>Indicates that the second argument refers to the execution target indicated by the first argument.</returns>
		public static bool MatchTarget(this IExecutionTarget which, object argument, bool allowchild = false, bool allowdirect = false)
		{
			// This may be null when the argument cannot be resolved, and neither comparison below
			// then matches.
			var extracted = ExtractExecutionTarget(argument);

			// Both flags default to false, so the caller must enable at least one of them for this
			// method to return true.
			if (allowdirect && which == extracted)
			{
				return true;
			}
			else if (allowchild && IsChildOf(which, extracted))
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		private static bool IsChildOf(IExecutionTarget which, IExecutionTarget that)
		{
			// Only a direct parent counts; a grandchild target is not recognised.
			var etchild = that as IExecutionTargetChild;

			return etchild != null && etchild.Parent == which;
		}

		private static IExecutionTarget ExtractExecutionTarget(object argument)
		{
			IExecutionTarget result = null;

			// Execution contexts are unwrapped through their Target until a target appears. A null
			// or unknown value ends the loop with null, and unknown values are logged.
			while (result == null)
			{
				if (argument == null)
				{
					break;
				}

				if (argument is IExecutionTarget et)
				{
					result = et;
				}
				else if (argument is IExecutionContext ec)
				{
					argument = ec.Target;
				}
				else
				{
					Log.Warning($"W2577-05: asset requestor [{argument}] was not converted.");
					argument = null;
				}
			}

			return result;
		}
	}
}
