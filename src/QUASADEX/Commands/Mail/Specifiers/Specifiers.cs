using System;

using QUASADEX;
using QUASADEX.Attributes;
using Common;

namespace QUASADEX.Commands.Mail.Specifiers
{
	/// <summary>
	/// Addresses a recipient (client) on a CUBE network, but does not include any routing
	/// information
	/// </summary>
	[SerializationSyntax(0x11B )] // 283
	public class CubeMailRecipientSpecifier : NetworkMailRecipientSpecifier
	{
	}

	/// <summary>
	/// Addresses a recipient (client) on a MTNS network
	/// </summary>
	public class MtnsMailRecipientSpecifier : NetworkMailRecipientSpecifier
	{
	}

	/// <summary>
	/// Superclass denoting a recipient on a file-based mail exchange network and contains
	/// any relevant network implementation information
	/// </summary>
	public abstract class NetworkMailRecipientSpecifier : MailRecipientSpecifier
	{
	}

	/// <summary>
	/// Superclass of all QUASADEX mail recipient specifiers on the internet
	/// </summary>
	[SerializationSyntax(0xF2 )] // 242
	public class RoutedMailRecipientSpecifier : MailRecipientSpecifier
	{
        public RoutedMailRecipientSpecifier()
        {
        }

        /// <summary>
        /// Sets only Address; DisplayName and routing stay empty.
        /// </summary>
        public RoutedMailRecipientSpecifier(String address )
        {
            this.Address = address;
        }

		/// <summary>
		/// Copies only Address and DisplayName; RoutingInformation is not carried over and the copy
		/// starts with an empty list. A null argument throws.
		/// </summary>
		public RoutedMailRecipientSpecifier( MailRecipientSpecifier other )
		{
			this.Address     = other.Address;
			this.DisplayName = other.DisplayName;
		}
	}

	/// <summary>
	/// Addresses a recipient (client) on the public internet
	/// </summary>
	[SyntaxSpecificationAttribute(@"
        Element =
        (
            MailRelaySettingsElement . AddRouting($) .
        )
        ;

        general-string . Address = $ .
        {
            DISPLAY general-string . DisplayName = $ .
        |
            WITH Element
        }
    ")]
	[SerializationSyntax(0x11C )] // 284
	public class SmtpMailRecipientSpecifier : NetworkMailRecipientSpecifier
	{
        /// <summary>
        /// An explicit parameterless constructor is required because another constructor is
        /// declared.
        /// </summary>
        public SmtpMailRecipientSpecifier()
        {
        }

        public SmtpMailRecipientSpecifier(String address )
        {
            this.Address = address;
        }
	}
}
