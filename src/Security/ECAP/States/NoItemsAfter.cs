namespace Security.ECAP.States {
    /// <summary>
    /// A state that implements this accepts no further elements after the current message.
    /// </summary>
    internal interface NoItemsAfter {
    }
}
