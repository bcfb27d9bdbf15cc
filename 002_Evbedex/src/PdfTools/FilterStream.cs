namespace PdfTools
{
	/// <summary>
	/// The data of a PDF stream, read one byte at a time. Both reads give -1 once the data
	/// has ended.
	/// </summary>
	public abstract class FilterStream
	{
		/// <summary>
		/// The next byte, left in place; -1 at the end.
		/// </summary>
		public abstract int PeekByte();

		/// <summary>
		/// The next byte, moving past it; -1 at the end.
		/// </summary>
		public abstract int ReadByte();
	}
}
