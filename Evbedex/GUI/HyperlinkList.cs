/*
 * Stores a sequence of Hyperlink entries in which each position is kept as a distance from the
 * previous link's start, so absolute offsets come from summing distances. Add must be called in
 * increasing position order, and End then closes the most recent link. Lookup finds the link
 * covering a position and records its index, which GetNextLink uses to step forward.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace Evbedex.GUI
{
	public class HyperlinkList
	{
		public ArrayList links;
		/// <summary>
		/// Start position of the most recently added link, used to turn absolute positions into
		/// relative ones.
		/// </summary>
		int last_begin;

		public HyperlinkList()
		{
			links = new ArrayList();
			last_begin = 0;
		}
		public void Clear()
		{
			links.Clear();
			last_begin = 0;
		}
		public Hyperlink Add(int b, String l, LinkType t)
		{
			// Links added at 10 and then 25 store distances 10 and 15.
			Hyperlink h = new Hyperlink(b - last_begin, 0, l, t);

			links.Add(h);
			last_begin = b;

			return h;
		}
		public void End(int e)
		{
			Hyperlink h = (Hyperlink)links[links.Count - 1];
			// last_begin still holds the last link's start, so e=40 after a start of 25 gives a
			// length of 15.
			h.Length = e - last_begin;
		}

		public int GetLinkLocation(int linknum)
		{
			int i;
			int link_begin = 0;
			if (links.Count == 0) return -1;

			// The loop includes linknum itself, so the sum is that link's absolute start.
			for (i = 0; i <= linknum; i++)
			{
				Hyperlink h = (Hyperlink)links[i];
				link_begin += h.Distance;
			}

			return link_begin;
		}
		public Hyperlink Lookup(int loc)
		{
			int i;
			int begin = 0;
			for (i = 0; i < links.Count; i++)
			{
				Hyperlink l = (Hyperlink)links[i];
				begin += l.Distance;
				// Both ends are inclusive and the first match wins, so a position at one link's
				// end can shadow the next link.
				if (begin <= loc && loc <= begin + l.Length)
				{
					// Index is set only here, so GetNextLink relies on a prior Lookup.
					l.Index = i;
					return l;
				}
			}

			return null;
		}
		public Hyperlink GetNextLink(Hyperlink h)
		{
			if ((h.Index + 1) < links.Count)
			{
				return (Hyperlink)links[h.Index + 1];
			}

			return null;
		}
		public Hyperlink Last
		{
			get
			{
				if (links.Count > 0)
				{
					return (Hyperlink)links[links.Count - 1];
				}

				return null;
			}
		}
		public int Count
		{
			get{return links.Count;}
		}
		public Hyperlink GetLinkNumber(int i)
		{
			if (i < links.Count)
			{
				return (Hyperlink)links[i];
			}

			return null;
		}
	}
}
