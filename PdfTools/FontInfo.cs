using System;
using System.Collections;
using System.Text;

namespace PdfTools
{
	/// <summary>
	/// A font of a page as the text layout needs it: the character each code of a string
	/// stands for, and the width of each character in thousandths of the font size. Made by
	/// StandardFonts. Widths come either from the font's /Widths array, indexed by code, or
	/// (UseUnencodedWidths) from a standard font's table, indexed by the character itself.
	/// </summary>
	public class FontInfo
	{
		private char[] m_Encoding;
		private bool m_OwnEncoding;
		private Hashtable m_Codes;
		private Hashtable m_Texts;
		private bool m_UseUnencodedWidths;
		private int m_FirstChar;
		private int m_LastChar;
		private ushort[] m_Widths;
		private int m_MissingWidth;

		/// <summary>
		/// encoding (256 characters, '\0' for none) is shared until this font changes it.
		/// </summary>
		internal FontInfo(char[] encoding, bool useUnencodedWidths, int firstChar, int lastChar, ushort[] widths, int missingWidth)
		{
			m_Encoding = encoding;
			m_OwnEncoding = false;
			m_Codes = null;
			m_UseUnencodedWidths = useUnencodedWidths;
			m_FirstChar = firstChar;
			m_LastChar = lastChar;
			m_Widths = (widths == null) ? new ushort[0] : widths;
			m_MissingWidth = missingWidth;
		}

		public bool UseUnencodedWidths
		{
			get { return m_UseUnencodedWidths; }
		}

		/// <summary>
		/// The character of a code; '\0' (which the layout drops) when the code stands for none.
		/// </summary>
		public char GetChar(int code)
		{
			if (code < 0 || code >= m_Encoding.Length)
			{
				return '\0';
			}
			return m_Encoding[code];
		}

		/// <summary>
		/// The text of a code: several characters for a ligature that a ToUnicode map spells
		/// out, else the character of GetChar ("" for none).
		/// </summary>
		public string GetText(int code)
		{
			if (m_Texts != null && m_Texts.Contains(code))
			{
				return (string)m_Texts[code];
			}
			char c = GetChar(code);
			if (c >= '\uFB00' && c <= '\uFB06')
			{
				// a ligature glyph of an encoding (as /fi) gives its letters
				return new string[] { "ff", "fi", "fl", "ffi", "ffl", "st", "st" }[c - '\uFB00'];
			}
			return (c == '\0') ? "" : c.ToString();
		}

		/// <summary>
		/// Makes the encoding this font's own before it is changed code by code (by /Differences
		/// or a ToUnicode map); codes not changed keep their characters.
		/// </summary>
		public void InitEncoding()
		{
			if (!m_OwnEncoding)
			{
				m_Encoding = (char[])m_Encoding.Clone();
				m_OwnEncoding = true;
			}
		}

		/// <summary>
		/// Code now stands for character c. The parser reads strings a byte at a time, so codes
		/// above 255 are not kept.
		/// </summary>
		public void SetEncoding(ushort c, uint code)
		{
			if (code >= m_Encoding.Length)
			{
				return;
			}
			InitEncoding();
			m_Encoding[code] = (char)c;
			m_Codes = null;
			if (m_Texts != null)
			{
				m_Texts.Remove((int)code);
			}
		}

		/// <summary>
		/// Code now stands for the characters of text (a ligature such as "fi"); GetChar gives
		/// the first.
		/// </summary>
		public void SetEncoding(string text, uint code)
		{
			SetEncoding((text.Length > 0) ? text[0] : '\0', code);
			if (text.Length > 1 && code < m_Encoding.Length)
			{
				if (m_Texts == null)
				{
					m_Texts = new Hashtable();
				}
				m_Texts[(int)code] = text;
			}
		}

		/// <summary>
		/// Uses a named encoding such as /WinAnsiEncoding; a name not known leaves the encoding
		/// as it is.
		/// </summary>
		public void UsePredefinedEncoding(string name)
		{
			char[] e = StandardFonts.PredefinedEncoding(name);
			if (e != null)
			{
				m_Encoding = e;
				m_OwnEncoding = false;
				m_Codes = null;
			}
		}

		/// <summary>
		/// The width of a character of this font, in thousandths of the font size.
		/// </summary>
		public int Width(char c)
		{
			int code;
			if (m_UseUnencodedWidths)
			{
				code = c;
				if (code > m_LastChar)
				{
					// an accented letter is as wide as its base letter
					code = c.ToString().Normalize(NormalizationForm.FormD)[0];
				}
			}
			else
			{
				if (m_Codes == null)
				{
					// a character of several codes takes the first that has a width
					m_Codes = new Hashtable();
					for (int i = 0; i < m_Encoding.Length; i++)
					{
						char e = m_Encoding[i];
						if (e != '\0' && (!m_Codes.Contains(e) || (!HasWidth((int)m_Codes[e]) && HasWidth(i))))
						{
							m_Codes[e] = i;
						}
					}
				}
				object o = m_Codes[c];
				if (o == null)
				{
					return m_MissingWidth;
				}
				code = (int)o;
			}
			if (!HasWidth(code))
			{
				return m_MissingWidth;
			}
			return m_Widths[code - m_FirstChar];
		}

		private bool HasWidth(int code)
		{
			return code >= m_FirstChar && code <= m_LastChar && code - m_FirstChar < m_Widths.Length;
		}

		/// <summary>
		/// RightToLeft when the first letter of s is of a right-to-left script (Hebrew, Arabic
		/// and their neighbours), otherwise LeftToRight, also when s has no letter.
		/// </summary>
		public static ScriptDirection GetScriptDirection(string s)
		{
			foreach (char c in s)
			{
				if ((c >= '\u0590' && c <= '\u08FF') || (c >= '\uFB1D' && c <= '\uFDFF') || (c >= '\uFE70' && c <= '\uFEFE'))
				{
					return ScriptDirection.RightToLeft;
				}
				if (Char.IsLetter(c))
				{
					return ScriptDirection.LeftToRight;
				}
			}
			return ScriptDirection.LeftToRight;
		}
	}
}
