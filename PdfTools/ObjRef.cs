using System;
using System.Text.RegularExpressions;

namespace PdfTools
{
	/// <summary>
	/// A reference to an indirect object: its number and generation, and its file offset once
	/// the cross reference table has given it (0 before).
	/// </summary>
	public class ObjRef
	{
		private static Regex regRef = new Regex(@"^\s*([0-9]+)\s+([0-9]+)\s+R");

		private long m_Number;
		private long m_Offset;
		private int m_Generation;

		public ObjRef(long number, long offset, int generation)
		{
			m_Number = number;
			m_Offset = offset;
			m_Generation = generation;
		}

		/// <summary>
		/// The object number, a long as the cross reference table is keyed by it.
		/// </summary>
		public long Number
		{
			get { return m_Number; }
		}

		public long Offset
		{
			get { return m_Offset; }
		}

		public int Generation
		{
			get { return m_Generation; }
		}

		/// <summary>
		/// Reads a reference written as "12 0 R"; null when the text is not one.
		/// </summary>
		public static ObjRef FromString(string s)
		{
			if (s == null)
			{
				return null;
			}
			Match m = regRef.Match(s);
			if (!m.Success)
			{
				return null;
			}
			return new ObjRef(Convert.ToInt64(m.Groups[1].Value), 0, Convert.ToInt32(m.Groups[2].Value));
		}
	}
}
