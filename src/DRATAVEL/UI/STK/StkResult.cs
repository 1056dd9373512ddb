namespace DRATAVEL.UI.STK
{
	///-------------------------------------------------------------------

	public class StkResult
	{
		/// <summary>
		/// True only when a choice or line was taken; Escape leaves it false.
		/// </summary>
		public bool Accepted;

		// actual value that user selected.

		public int Selection;

		// display and user input string.

		public string Text;
	}

	///////////////////////////////////////////////////////////////////
}
