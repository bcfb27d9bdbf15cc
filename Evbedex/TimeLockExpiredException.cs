using System;

namespace Evbedex {
	/// <summary>
	/// Thrown by TimeLock after its expired window closes; the message is the expiry date.
	/// </summary>
	public class TimeLockExpiredException : Exception {

		public TimeLockExpiredException(string message) : base(message) {
		}
	}
}
