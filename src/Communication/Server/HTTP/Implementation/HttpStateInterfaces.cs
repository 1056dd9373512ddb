namespace Communication.Server.HTTP.Implementation
{
	/// <summary>
	/// Marker interfaces of the context and response states: a check asks for a capability
	/// instead of listing every state.
	/// </summary>

	internal interface IShouldReceive { }

	internal interface ICanExecute { }

	internal interface ICanSend { }

	internal interface IShutdown { }

	internal interface IAllowHeaderWriting { }

	internal interface IAllowContentWriting { }
}
