/*
 * Defines serialized messages to open a key-store container by label, to send binary input on an
 * open handle and get binary output back, and to close handles. Each type carries its own numeric
 * syntax identifier and each member an ordinal tag. Changing either one changes how the value is
 * identified in serialized form.
 */
using QUASADEX.Attributes;
using QUASADEX.Commands.Content;
using QUASADEX.Commands.Content.Specifiers;

namespace QUASADEX.Commands.Security.Remoting
{
	public abstract class RemoteKeyStoreCommand
	{
	}

	[SerializationSyntax((SyntaxIdentifier)225)]
	public class RemoteKeyStoreReference
	{
		[SerializationSyntax(1)]
		public string Identifier;
	}

	[SerializationSyntax((SyntaxIdentifier)226)]
	public class RemoteKeyStoreOpenCommand : RemoteKeyStoreCommand
	{
		[SerializationSyntax(1)]
		public string Container;

		[SerializationSyntax(2)]
		public string Label;

		[SerializationSyntax(3)]
		public bool CreateIf;
	}

	[SerializationSyntax((SyntaxIdentifier)227)]
	public class RemoteKeyStoreCloseCommand : RemoteKeyStoreCommand, ICommandAllowInTermination
	{
		/// <summary>
		/// Takes an array, so one close can release several handles. This is the only command here
		/// that implements ICommandAllowInTermination.
		/// </summary>
		[SerializationSyntax(1)]
		public RemoteKeyStoreReference[] Handles;
	}

	[SerializationSyntax((SyntaxIdentifier)213)]
	public class RemoteKeyStoreTransactCommand : RemoteKeyStoreCommand
	{
		[SerializationSyntax(1)]
		public RemoteKeyStoreReference Handle;

		[SerializationSyntax(2)]
		public BinaryContentSpecifier Input;
	}

    [SerializationSyntax((SyntaxIdentifier)214)]
    public class RemoteKeyStoreTransactResult
    {
        [SerializationSyntax(2)]
        public BinaryContentSpecifier Output;
    }
}
