namespace PdfTools {
    /// <summary>
    /// Enumeration of text script directions
    /// </summary>
    public enum ScriptDirection {
        /// <summary>
        /// Unknown is 0 so a default-initialised value means no direction has been found.
        /// </summary>
        Unknown = 0,
        LeftToRight = 1,
        RightToLeft = 2
    }
}
