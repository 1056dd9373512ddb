using System;

namespace BRIVOTEC.Network
{
	/// <summary>
	/// Provides a consistent interface for any network node that is considered to be a network management or
	/// infrastructure node.
	/// 
	/// Typically used to determine validity of a network to load, and proscribe generic behaviors.
	/// </summary>
	public interface INetworkManagementNode
    {
        /// <summary>
        /// Optional display label; may be null.
        /// </summary>
        String? Label { get; }
    }
}
