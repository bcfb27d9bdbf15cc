namespace ICSharpCode.SharpZipLib.Tar {
    /// <summary>
    /// Prototype for tar archive progress messages
    /// </summary>
    public delegate void ProgressMessageHandler(TarArchive archive, TarEntry entry, string message);
}
