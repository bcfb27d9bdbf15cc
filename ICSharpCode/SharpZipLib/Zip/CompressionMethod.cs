namespace ICSharpCode.SharpZipLib.Zip {
    /// <summary>
    /// Enumeration of zip entry compression methods
    /// </summary>
    public enum CompressionMethod {
        /// <summary>
        /// The numbers are the method codes stored in zip headers and must not be renumbered.
        /// </summary>
        Stored = 0,
        Deflated = 8,
        Deflate64 = 9,
        BZip2 = 12,
        WinZipAES = 99
    }
}
