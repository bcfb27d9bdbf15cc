using System;

namespace Evbedex {
	/// <summary>
	/// Error reports of the program's own code that have no window or log to go to.
	/// </summary>
	public class Console {

		/// <summary>
		/// Writes the message as one line to the standard error stream.
		/// </summary>
		public static void Error(string message) {

			System.Console.Error.WriteLine(message);
		}
	}
}
