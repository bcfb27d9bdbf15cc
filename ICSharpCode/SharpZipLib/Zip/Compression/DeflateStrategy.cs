namespace ICSharpCode.SharpZipLib.Zip.Compression {
    /// <summary>
    /// Enumeration of deflate strategies
    /// </summary>
    public enum DeflateStrategy {
        /// <summary>
        /// The numbers match zlib's strategy constants.
        /// </summary>
        Default = 0,
        Filtered = 1,
        HuffmanOnly = 2
    }
}
