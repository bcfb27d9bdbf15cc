using System;

namespace Evbedex
{
	/// <summary>
	/// The search configuration that the API sets up and the index builder reads.
	/// </summary>
	public class Globals
	{
		public static SearchConfig SearchConfig;
	}
}
