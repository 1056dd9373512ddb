/*
 * Defines the password lookup command and the records a search returns. The command's grammar
 * optionally narrows the lookup by location, service and user, and it can ask for the plain text.
 */
using System.Collections.Generic;
using QUASADEX;
using QUASADEX.Commands.Security.Abstract;
using Common;

namespace QUASADEX.Commands.Security.Passwords
{
	public class PasswordSearchResultCollection : RecordSource<PasswordSearchResult>
	{
		public override IEnumerable<object> GetRecords() => Items;

		/// <summary>
		/// Starts as an empty list, so an unpopulated collection yields an empty sequence, not
		/// null.
		/// </summary>
		public List<PasswordSearchResult> Items = new List<PasswordSearchResult>();
	}

	public class PasswordSearchResult
	{
		public object Result;

		public ObjectState State;
 
		public string Location;

		public string ServiceIdentifier;

		public string UserName;
	}

	public class PasswordSearchArgument
	{
		public string Destination;
		
		public string ServiceIdentifier;
		
        public string UserName;
	}

	[SyntaxSpecification(@"
        {
            LabelSyntax . Location = $ .
        |
            SERVICE LabelSyntax . Service = $ .
        |
            USER LabelSyntax . UserName = $ .
        |
            EXTRACT . WantPlainText = MakeLong(1) .
        }
    ")]
	public class PasswordLookupCommand : CredentialCommand
	{
		public object Location;

		public object Service;

		public object UserName;

		/// <summary>
		/// Stays null unless the EXTRACT keyword appears, in which case it holds the MakeLong(1)
		/// result. It is typed as an object, not a bool.
		/// </summary>
		public object WantPlainText;
	}
}
