namespace Evbedex
{
    using PdfTools;

    public class HashEntryPtrs
    {
        public long lIndexOffset;
        public int iOvflOffset; // offset in ovfl file
        public int iValid;

        public HashEntryPtrs()
        {
            lIndexOffset = 0;
            iOvflOffset = 0;
            iValid = 0;
        }

        public HashEntryPtrs(long l_IndexOffset, int i_OvflOffset, int i_Valid)
        {
            lIndexOffset = l_IndexOffset;
            iOvflOffset = i_OvflOffset;
            iValid = i_Valid;
        }
    }

    public class HashEntry
    {
        public HashEntryPtrs p;
        public string sText;
        public string sIndex;
        public byte[] bIndex;

        public HashEntry()
        {
        }

        /// <summary>
        /// Maps s from position start to a slot in [0, iSize). The result depends on
        /// string.GetHashCode, which .NET does not promise to be stable across runtimes or
        /// processes, so it should not be relied on for persisted slot numbers. iSize must be
        /// positive.
        /// </summary>
        public static long GetHash(string s, int start, long iSize)
        {
            // Text is extracted from the start position passed and its hash
            // code computed. The index is made positive, hence the 
            // 0x7FFFFFFF mask, then modulated by the size of the table.
            //

            long value;

            // Hash works on utf-16 stream.
            //
            string text = s.Substring(start, s.Length - start);

            value = text.GetHashCode();
            // Clearing the sign bit keeps the remainder non-negative.
            value &= 0x7FFFFFFF;

            return value % iSize;
        }

        /// <summary>
        /// Ordinal comparison, so ordering follows UTF-16 code units rather than culture rules.
        /// </summary>
        public int CompareTo(HashEntry h)
        {
            return string.CompareOrdinal(sText, h.sText);
        }

        public void SetIndex(string s)
        {
            sIndex = s;
        }
    }
}
