using QUASADEX.Attributes;
using Common;
using QUASADEX;
using QUASADEX.RuntimeTypes;
using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Namespace.Results
{
	/// <summary>
	/// Base marker for the ways a policy can be used; the subclasses carry no data and differ only
	/// by type.
	/// </summary>
	public abstract class PolicyUsage {}

	/*
	 * Policy usage within the staging phase of a namespace.
	 */
	/*********************************************************************************************/
	public sealed class NamespacePolicyUsage : PolicyUsage
	{
	}

	/*
	 * Policy usage within a historical utilization result.
	 */
	/*********************************************************************************************/
	public sealed class UtilizationPolicyUsage : PolicyUsage
	{
	}

	/*
	 * Policy is used as the default policy (either for the staging phase or a utilization result.
	 */
	/*********************************************************************************************/
	public sealed class DefaultPolicyUsage : PolicyUsage
	{
	}

	/*********************************************************************************************/
	public class NamespacePolicyInfo
	{
		/// <summary>
		/// Usage holds PolicyUsage markers; one policy can appear in several usages at once, such
		/// as namespace staging and default.
		/// </summary>
		public byte[] PolicyKey;
		public object Implementation;
		public object[] Usage;
		public string StorageURI;
	}
}
