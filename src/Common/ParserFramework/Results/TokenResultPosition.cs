namespace Common.ParserFramework.Results {
	public enum TokenResultPosition {
		/// <summary>
		/// Start of the current selection
		/// </summary>
		SelectionStart,

		/// <summary>
		/// End of the current selection
		/// </summary>
		SelectionEnd,

		/// <summary>
		/// End of the current production, the last selected token could be fewer 
		/// word(s) from the end.
		/// </summary>
		ProductionEnd
	}
}
