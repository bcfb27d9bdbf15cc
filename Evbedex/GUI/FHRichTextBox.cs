using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace Evbedex.GUI
{
	/// <summary>
	/// The rich text box of the result areas. Text written at the caret takes the font and colour
	/// set there just before; the box can hold back its redraw while a block of text is swapped,
	/// ignore double clicks while the pointer is over a link that a click opens, and lay its text
	/// out onto printed pages.
	/// </summary>
	public class FHRichTextBox : System.Windows.Forms.RichTextBox
	{
		private const int WM_LBUTTONUP = 0x0202;
		private const int WM_LBUTTONDBLCLK = 0x0203;

		/// <summary>
		/// Pixels per inch of the screen values the box is given (indents and tab stops), as the
		/// main window computes them.
		/// </summary>
		private const float SCREEN_DPI = 96f;

		/// <summary>
		/// Without tab stops of its own a paragraph tabs to every half inch, as the box does.
		/// </summary>
		private const float DEFAULT_TAB_INCHES = 0.5f;

		private bool suppressDoubleClicks;
		private bool swallowButtonUp;

		private int updateSuspended;
		private bool selectionChangedHeld;

		// The format set at the caret for the text inserted there next.
		private Font insertFont;
		private System.Drawing.Color insertColor;
		private int insertPos;
		private int applyingFormat;

		private static int logoWidth = -1;

		// Print layout, built by the first FormatRange of a print job and freed by FormatRangeDone.
		private string printText;
		private ArrayList printRuns;
		private StringFormat printFormat;
		private float printInch;

		/// <summary>
		/// One stretch of text in a single font and colour.
		/// </summary>
		private class Run
		{
			public int Start;
			public int Length;
			public Font Font;
			public System.Drawing.Color Color;
			public Font DrawFont;
		}

		/// <summary>
		/// A part of a printed line: text of one run, placed at X.
		/// </summary>
		private class Piece
		{
			public int Start;
			public int Length;
			public Run Run;
			public float X;
			public float Width;
		}

		public FHRichTextBox()
		{
			insertPos = -1;
		}

		/// <summary>
		/// True when the box shows its text without fonts, colours and paragraph formatting. This
		/// box always keeps the formatting the results are written with.
		/// </summary>
		public bool NoFormatting
		{
			get { return false; }
		}

		/// <summary>
		/// Set with nothing selected, the font is the one the text inserted next at the caret
		/// takes, and reading it there gives it back until the caret moves. The box is not given
		/// it at the caret itself: the text is formatted once it is in (see SelectedText).
		/// </summary>
		public new Font SelectionFont
		{
			get
			{
				if (insertFont != null && InsertPending())
					return insertFont;
				return base.SelectionFont;
			}
			set
			{
				if (SelectionLength == 0)
				{
					StartInsertFormat();
					insertFont = value;
					return;
				}
				base.SelectionFont = value;
			}
		}

		/// <summary>
		/// Set with nothing selected, the colour is the one the text inserted next at the caret
		/// takes, as SelectionFont.
		/// </summary>
		public new System.Drawing.Color SelectionColor
		{
			get
			{
				if (!insertColor.IsEmpty && InsertPending())
					return insertColor;
				return base.SelectionColor;
			}
			set
			{
				if (SelectionLength == 0)
				{
					StartInsertFormat();
					insertColor = value;
					return;
				}
				base.SelectionColor = value;
			}
		}

		/// <summary>
		/// Text put in at the caret takes the font and colour set there before; the caret stays
		/// behind it with the same format, so writing on goes on in it. The caret is set again
		/// after every change: Mono's box otherwise keeps a stale caret after a replace that
		/// spans lines, and its next Clear or SelectionFont throws.
		/// </summary>
		public override string SelectedText
		{
			get { return base.SelectedText; }
			set
			{
				int start;
				Font f;
				System.Drawing.Color c;

				start = SelectionStart;
				if (!InsertPending() || (insertFont == null && insertColor.IsEmpty))
				{
					base.SelectedText = value;
					Select(start + (value == null ? 0 : value.Length), 0);
					return;
				}
				f = insertFont;
				c = insertColor;
				base.SelectedText = value;
				if (value != null && value.Length > 0)
				{
					applyingFormat++;
					Select(start, value.Length);
					if (f != null)
						base.SelectionFont = f;
					if (!c.IsEmpty)
						base.SelectionColor = c;
					Select(start + value.Length, 0);
					applyingFormat--;
				}
				insertFont = f;
				insertColor = c;
				insertPos = start + (value == null ? 0 : value.Length);
			}
		}

		private bool InsertPending()
		{
			return insertPos >= 0 && insertPos == SelectionStart && SelectionLength == 0;
		}

		private void StartInsertFormat()
		{
			if (InsertPending())
				return;
			insertFont = null;
			insertColor = System.Drawing.Color.Empty;
			insertPos = SelectionStart;
		}

		/// <summary>
		/// Height in pixels of one line in the box's font; the mouse wheel scrolls by it.
		/// </summary>
		public int LineHeight
		{
			get { return Font.Height; }
		}

		/// <summary>
		/// Returns how many pixels the caret is still left of the place where the logo starts when
		/// it is centred on the line, as on a printed page; 0 when the caret is there or past it.
		/// </summary>
		public int PixelsToLogo()
		{
			Point caret;
			int logoLeft;

			caret = GetPositionFromCharIndex(SelectionStart);
			logoLeft = (ClientSize.Width - LogoWidth) / 2;
			if (caret.X >= logoLeft)
				return 0;
			return logoLeft - caret.X;
		}

		/// <summary>
		/// Width of the header logo, read once.
		/// </summary>
		private static int LogoWidth
		{
			get
			{
				if (logoWidth < 0)
				{
					Evbedex.GUI.Panels.FHHeadPanel headPanel;
					Image logo;

					logoWidth = 0;
					headPanel = new Evbedex.GUI.Panels.FHHeadPanel();
					logo = headPanel.GetLogo();
					if (logo != null)
						logoWidth = logo.Width;
					headPanel.Dispose();
				}
				return logoWidth;
			}
		}

		/// <summary>
		/// Double clicks act again as the box's own (a double click selects a word).
		/// </summary>
		public void AllowDoubleClicks()
		{
			suppressDoubleClicks = false;
		}

		/// <summary>
		/// The second click of a double click is dropped, press and release, so a link that a
		/// single click opens is neither opened twice nor has a word selected under it.
		/// </summary>
		public void SuppressDoubleClicks()
		{
			suppressDoubleClicks = true;
		}

		/// <summary>
		/// Holds back the box's selection notices while text is being replaced, and its redraw:
		/// the box paints only from the message loop, which the caller does not run until it
		/// resumes, so no half-done state shows. Calls nest; each must be matched by ResumeUpdate.
		/// </summary>
		public void SuspendUpdate()
		{
			updateSuspended++;
		}

		/// <summary>
		/// Ends a SuspendUpdate. The last one gives a held selection notice and redraws the box
		/// once.
		/// </summary>
		public void ResumeUpdate()
		{
			if (updateSuspended == 0)
				return;
			updateSuspended--;
			if (updateSuspended > 0)
				return;
			if (selectionChangedHeld)
			{
				selectionChangedHeld = false;
				base.OnSelectionChanged(EventArgs.Empty);
			}
			Invalidate();
		}

		protected override void OnSelectionChanged(EventArgs e)
		{
			if (applyingFormat > 0)
				return;
			// A format set at the caret is for that place only.
			if (insertPos >= 0 && (SelectionStart != insertPos || SelectionLength != 0))
				insertPos = -1;
			if (updateSuspended > 0)
			{
				selectionChangedHeld = true;
				return;
			}
			base.OnSelectionChanged(e);
		}

		protected override void WndProc(ref Message m)
		{
			if (suppressDoubleClicks && m.Msg == WM_LBUTTONDBLCLK)
			{
				swallowButtonUp = true;
				return;
			}
			if (swallowButtonUp && m.Msg == WM_LBUTTONUP)
			{
				swallowButtonUp = false;
				return;
			}
			base.WndProc(ref m);
		}

		protected override void OnTextChanged(EventArgs e)
		{
			// A print layout belongs to the text it was built from.
			FreeRuns();
			printText = null;
			base.OnTextChanged(e);
		}

		/// <summary>
		/// Lays out the text from charFrom up to charTo on the page of e, inside its margins, and
		/// draws it unless measureOnly. hardLeft and hardTop are the printer's unprintable offsets,
		/// in the page's units, where the page graphics has its origin. Returns the index of the
		/// first character that did not fit, or charTo when all did.
		/// </summary>
		public int FormatRange(bool measureOnly, PrintPageEventArgs e, int hardLeft, int hardTop, int charFrom, int charTo)
		{
			Graphics g;
			Rectangle area;
			int pos;
			int end;
			float y;
			bool firstLine;

			g = e.Graphics;
			area = e.MarginBounds;
			// The offsets can not lie outside the margins; a printer that gives none prints from
			// the page's corner.
			if (hardLeft < 0 || hardLeft > area.Left)
				hardLeft = 0;
			if (hardTop < 0 || hardTop > area.Top)
				hardTop = 0;
			area.Offset(-hardLeft, -hardTop);

			PreparePrint();
			printInch = UnitsPerInch(g);
			end = charTo;
			if (charTo > printText.Length)
				charTo = printText.Length;
			if (charFrom < 0)
				charFrom = 0;

			pos = charFrom;
			y = area.Top;
			firstLine = true;
			while (pos < charTo)
			{
				ArrayList pieces;
				int next;
				float height;
				float ascent;

				pieces = new ArrayList();
				next = LayoutLine(g, pos, charTo, area.Width, pieces, out height, out ascent);
				// A line that does not fit goes to the next page, except the first of a page,
				// which is printed even when it is taller than the page.
				if (!firstLine && y + height > area.Bottom)
					break;
				if (!measureOnly)
					DrawLine(g, pieces, area.Left, y, ascent);
				y += height;
				pos = next;
				firstLine = false;
			}
			// At the end of the text the whole range is done, however the caller counted it.
			if (pos >= printText.Length)
				return Math.Max(pos, end);
			return pos;
		}

		/// <summary>
		/// Frees the layout the printing of the box's text has built.
		/// </summary>
		public void FormatRangeDone()
		{
			FreeRuns();
			printText = null;
			if (printFormat != null)
			{
				printFormat.Dispose();
				printFormat = null;
			}
		}

		private void FreeRuns()
		{
			if (printRuns != null)
			{
				foreach (Run run in printRuns)
				{
					if (run.DrawFont != null)
						run.DrawFont.Dispose();
				}
			}
			printRuns = null;
		}

		/// <summary>
		/// Reads the text and its runs of font and colour once for the whole print job.
		/// </summary>
		private void PreparePrint()
		{
			int paraStart;

			if (printFormat == null)
			{
				printFormat = (StringFormat)StringFormat.GenericTypographic.Clone();
				printFormat.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
			}
			if (printText != null && printRuns != null)
				return;

			printText = Text;
			printRuns = new ArrayList();
			paraStart = 0;
			while (paraStart <= printText.Length)
			{
				int paraEnd;

				paraEnd = printText.IndexOf('\n', paraStart);
				if (paraEnd < 0)
					paraEnd = printText.Length;
				ReadRuns(paraStart, paraEnd);
				paraStart = paraEnd + 1;
			}
		}

		/// <summary>
		/// Splits the paragraph start..end (its line end left out) into runs. Each run is found by
		/// doubling a selection until the font or colour changes within it, then halving back to
		/// where the change is. An empty paragraph gets one run, for its line end, in the font
		/// the caret has there.
		/// </summary>
		private void ReadRuns(int start, int end)
		{
			int pos;

			if (start == end)
			{
				Run run;

				if (end == printText.Length)
					return;
				run = new Run();
				run.Start = start;
				run.Length = 1;
				Select(start, 0);
				run.Font = SelectionFont;
				run.Color = SelectionColor;
				if (run.Font == null)
					run.Font = Font;
				printRuns.Add(run);
				return;
			}

			pos = start;
			while (pos < end)
			{
				Run run;
				int good;
				int step;
				int bad;

				run = new Run();
				run.Start = pos;
				Select(pos, 1);
				run.Font = SelectionFont;
				run.Color = SelectionColor;
				if (run.Font == null)
					run.Font = Font;

				good = 1;
				bad = -1;
				step = 1;
				while (pos + good < end)
				{
					int len;

					len = Math.Min(good + step, end - pos);
					if (SameStyle(pos, len, run))
					{
						good = len;
						step *= 2;
					}
					else
					{
						bad = len;
						break;
					}
				}
				if (bad > 0)
				{
					while (bad - good > 1)
					{
						int mid;

						mid = (good + bad) / 2;
						if (SameStyle(pos, mid, run))
							good = mid;
						else
							bad = mid;
					}
				}
				run.Length = good;
				printRuns.Add(run);
				pos += good;
			}
		}

		private bool SameStyle(int pos, int len, Run run)
		{
			Font f;

			Select(pos, len);
			f = SelectionFont;
			if (f == null || !f.Equals(run.Font))
				return false;
			return SelectionColor == run.Color;
		}

		private Run RunAt(int pos)
		{
			int lo;
			int hi;

			lo = 0;
			hi = printRuns.Count - 1;
			while (lo < hi)
			{
				int mid;

				mid = (lo + hi + 1) / 2;
				if (((Run)printRuns[mid]).Start <= pos)
					lo = mid;
				else
					hi = mid - 1;
			}
			if (hi < 0)
			{
				Run run;

				run = new Run();
				run.Font = Font;
				run.Color = ForeColor;
				return run;
			}
			return (Run)printRuns[lo];
		}

		/// <summary>
		/// Lays out one printed line from pos. Words wrap at spaces; a word wider than the line is
		/// broken where it no longer fits. Returns where the next line starts: past the line end
		/// when the paragraph is done.
		/// </summary>
		private int LayoutLine(Graphics g, int pos, int charTo, float width, ArrayList pieces, out float height, out float ascent)
		{
			int paraStart;
			int paraEnd;
			int lineEnd;
			float indent;
			float x;
			float inch;
			int[] tabs;
			HorizontalAlignment align;
			int i;

			paraStart = pos > 0 ? printText.LastIndexOf('\n', pos - 1) + 1 : 0;
			paraEnd = printText.IndexOf('\n', pos);
			if (paraEnd < 0)
				paraEnd = printText.Length;
			lineEnd = Math.Min(paraEnd, charTo);

			inch = printInch;
			Select(paraStart, 0);
			align = SelectionAlignment;
			tabs = SelectionTabs;
			indent = SelectionIndent * inch / SCREEN_DPI;
			if (pos > paraStart)
				indent += SelectionHangingIndent * inch / SCREEN_DPI;
			if (indent < 0)
				indent = 0;
			if (indent > width / 2)
				indent = width / 2;

			x = indent;
			i = pos;
			while (i < lineEnd)
			{
				if (printText[i] == '\t')
				{
					x = NextTab(x, tabs, inch);
					i++;
					continue;
				}

				int wordEnd;
				int inkEnd;
				float inkWidth;
				float fullWidth;

				// A word with the spaces after it; only its ink has to fit.
				inkEnd = i;
				while (inkEnd < lineEnd && printText[inkEnd] != ' ' && printText[inkEnd] != '\t')
					inkEnd++;
				wordEnd = inkEnd;
				while (wordEnd < lineEnd && printText[wordEnd] == ' ')
					wordEnd++;
				inkWidth = MeasureRange(g, i, inkEnd);
				fullWidth = inkEnd == wordEnd ? inkWidth : MeasureRange(g, i, wordEnd);

				if (x + inkWidth > width)
				{
					if (i > pos)
						break;
					// The first word of a line is wider than the line: as much of it as fits.
					int fit;

					fit = i + 1;
					while (fit < inkEnd && x + MeasureRange(g, i, fit + 1) <= width)
						fit++;
					AddPieces(g, i, fit, x, pieces);
					i = fit;
					break;
				}
				AddPieces(g, i, wordEnd, x, pieces);
				x += fullWidth;
				i = wordEnd;
			}

			if (align != HorizontalAlignment.Left && pieces.Count > 0)
			{
				float used;
				float shift;

				used = InkRight(g, pieces) - indent;
				shift = width - indent - used;
				if (align == HorizontalAlignment.Center)
					shift /= 2;
				if (shift > 0)
				{
					foreach (Piece p in pieces)
						p.X += shift;
				}
			}

			LineMetrics(g, pieces, i < printText.Length ? i : Math.Max(i - 1, 0), out height, out ascent);
			if (i == paraEnd && i < charTo)
				i++;
			return i;
		}

		/// <summary>
		/// Where the text ends on a line, trailing spaces left out.
		/// </summary>
		private float InkRight(Graphics g, ArrayList pieces)
		{
			Piece last;
			string s;

			last = (Piece)pieces[pieces.Count - 1];
			s = printText.Substring(last.Start, last.Length).TrimEnd(' ');
			if (s.Length == last.Length)
				return last.X + last.Width;
			return last.X + MeasureString(g, s, last.Run.Font);
		}

		private float NextTab(float x, int[] tabs, float inch)
		{
			float step;

			if (tabs != null)
			{
				foreach (int t in tabs)
				{
					float stop;

					stop = t * inch / SCREEN_DPI;
					if (stop > x + 0.5f)
						return stop;
				}
			}
			step = DEFAULT_TAB_INCHES * inch;
			return ((int)(x / step) + 1) * step;
		}

		private void AddPieces(Graphics g, int from, int to, float x, ArrayList pieces)
		{
			while (from < to)
			{
				Run run;
				Piece p;
				int end;

				run = RunAt(from);
				end = Math.Min(to, run.Start + run.Length);
				if (end <= from)
					end = to;
				p = new Piece();
				p.Start = from;
				p.Length = end - from;
				p.Run = run;
				p.X = x;
				p.Width = MeasureString(g, printText.Substring(from, end - from), run.Font);
				pieces.Add(p);
				x += p.Width;
				from = end;
			}
		}

		private float MeasureRange(Graphics g, int from, int to)
		{
			float w;

			w = 0;
			while (from < to)
			{
				Run run;
				int end;

				run = RunAt(from);
				end = Math.Min(to, run.Start + run.Length);
				if (end <= from)
					end = to;
				w += MeasureString(g, printText.Substring(from, end - from), run.Font);
				from = end;
			}
			return w;
		}

		private float MeasureString(Graphics g, string s, Font f)
		{
			if (s.Length == 0)
				return 0;
			return g.MeasureString(s, f, PointF.Empty, printFormat).Width;
		}

		/// <summary>
		/// A line is as tall as its tallest font; all of its text sits on one base line. An empty
		/// line takes the font at pos.
		/// </summary>
		private void LineMetrics(Graphics g, ArrayList pieces, int pos, out float height, out float ascent)
		{
			height = 0;
			ascent = 0;
			if (pieces.Count == 0)
			{
				Font f;

				f = RunAt(pos).Font;
				height = f.GetHeight(g);
				ascent = Ascent(g, f);
				return;
			}
			foreach (Piece p in pieces)
			{
				height = Math.Max(height, p.Run.Font.GetHeight(g));
				ascent = Math.Max(ascent, Ascent(g, p.Run.Font));
			}
		}

		private float Ascent(Graphics g, Font f)
		{
			System.Drawing.FontFamily ff;

			ff = f.FontFamily;
			return f.GetHeight(g) * ff.GetCellAscent(f.Style) / ff.GetLineSpacing(f.Style);
		}

		/// <summary>
		/// Units of the page graphics in one inch, whatever its page unit: the line spacing of a
		/// one-inch font against its design line spacing.
		/// </summary>
		private float UnitsPerInch(Graphics g)
		{
			System.Drawing.FontFamily ff;
			float perInch;

			ff = Font.FontFamily;
			using (Font inchFont = new Font(ff, 72f, FontStyle.Regular, GraphicsUnit.Point))
			{
				perInch = inchFont.GetHeight(g) * ff.GetEmHeight(FontStyle.Regular) / ff.GetLineSpacing(FontStyle.Regular);
			}
			return perInch;
		}

		/// <summary>
		/// Draws a laid out line. Underline and strike-out are drawn as lines of their own, under
		/// the whole piece (spaces between words too) save the line's trailing spaces.
		/// </summary>
		private void DrawLine(Graphics g, ArrayList pieces, float left, float top, float ascent)
		{
			float baseline;
			float inch;
			int n;

			baseline = (float)Math.Round(top + ascent);
			inch = printInch;
			n = 0;
			foreach (Piece p in pieces)
			{
				string s;
				string ink;
				System.Drawing.Color c;
				Font f;
				float y;

				n++;
				s = printText.Substring(p.Start, p.Length);
				ink = s.TrimEnd(' ');
				if (ink.Length == 0)
					continue;
				c = p.Run.Color;
				if (c.IsEmpty)
					c = ForeColor;
				f = p.Run.Font;
				y = baseline - (float)Math.Round(Ascent(g, f));
				using (SolidBrush brush = new SolidBrush(c))
				{
					g.DrawString(ink, DrawFont(p.Run), brush, left + p.X, y, printFormat);
				}
				if ((f.Style & (FontStyle.Underline | FontStyle.Strikeout)) != 0)
				{
					float em;
					float width;

					em = f.SizeInPoints * inch / 72f;
					if (n < pieces.Count || ink.Length == s.Length)
						width = p.Width;
					else
						width = MeasureString(g, ink, f);
					using (Pen pen = new Pen(c, Math.Max(em / 16f, inch / 300f)))
					{
						if ((f.Style & FontStyle.Underline) != 0)
							g.DrawLine(pen, left + p.X, baseline + em / 8f, left + p.X + width, baseline + em / 8f);
						if ((f.Style & FontStyle.Strikeout) != 0)
							g.DrawLine(pen, left + p.X, baseline - em / 4f, left + p.X + width, baseline - em / 4f);
					}
				}
			}
		}

		/// <summary>
		/// The run's font without underline and strike-out, which DrawLine draws itself.
		/// </summary>
		private Font DrawFont(Run run)
		{
			FontStyle style;

			style = run.Font.Style & ~(FontStyle.Underline | FontStyle.Strikeout);
			if (style == run.Font.Style)
				return run.Font;
			if (run.DrawFont == null)
				run.DrawFont = new Font(run.Font, style);
			return run.DrawFont;
		}
	}
}
