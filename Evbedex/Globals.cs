using System;

namespace Evbedex
{
	/// <summary>
	/// Description of Progress.
	/// </summary>
	public class Globals
	{
		public static SearchConfig SearchConfig;
	}
}
