using System;

namespace Evbedex
{
	// Used for ordinal comparison
	public class OrdinalString : System.IComparable
	{
		public  string S; 
		public OrdinalString(string s)
		{
			S = s;
		}
		// used for ordinal compare rather than a culture specific compare of strings
		public int CompareTo(Object o)
		{
			OrdinalString x = (OrdinalString)o;
			return String.CompareOrdinal(S, x.S);
		}
	}
}
