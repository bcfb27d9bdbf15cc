/*
 * Holds one link's data: Distance is its start relative to the previous link, as HyperlinkList
 * stores it; Length is its extent; plus text and type. Index is filled in by HyperlinkList.Lookup,
 * and Tools starts at zero.
 */
using System;
using System.Windows.Forms;

namespace Evbedex.GUI
{
	public class Hyperlink
	{
		int distance;
		int length;
		string link;
		LinkType type;
		/// <summary>
		/// Stays 0 until HyperlinkList.Lookup sets it.
		/// </summary>
		int index;
		int tools;

		public Hyperlink(int Distance, int Length, String Hypertext, LinkType Type)
		{
			distance = Distance;
			length = Length;
			link = Hypertext;
			type = Type;
			tools = 0;
		}
		public int Distance
		{
			get{return distance;}
			set{distance = value;}
		}
		public int Length
		{
			get{return length;}
			set{length = value;}
		}
		public String Link
		{
			get{return link;}
			set{link = value;}
		}
		public LinkType Type
		{
			get{return type;}
			set{type = value;}
		}
		public int Index
		{
			get{return index;}
			set{index = value;}
		}
		public int Tools
		{
			get{return tools;}
			set{tools = value;}
		}
	}
}
