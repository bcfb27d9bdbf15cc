/*
 * Exposes the build number as a static string, readable without creating an instance.
 */
namespace Evbedex
{
	public class BuildNumber
	{
		public BuildNumber()
		{
		}

		/// <summary>
		/// Public, static and not readonly, so any code can reassign it.
		/// </summary>
		public static string Build = "501";
	}
}
