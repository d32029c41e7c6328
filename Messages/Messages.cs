/*
 * Holds one message text with a requested flag, a request count and a timer counter, each exposed
 * as a plain get/set property with no validation.
 */
namespace VallaTor
{
	class Messages
	{
		/// <summary>
		/// Starts as an empty string, so Message is only null if a caller assigns null.
		/// </summary>
		private string _message = "";
		private bool _IsBeingRequested = false;
		private int _NumberOfTimesRequested = 0;
		private int _TimerCounter = 0;

		public string Message { get { return _message; } set { _message = value; } }
		public bool IsBeingRequested { get { return _IsBeingRequested; } set { _IsBeingRequested = value; } }
		public int NumberOfTimesRequested { get { return _NumberOfTimesRequested; } set { _NumberOfTimesRequested = value; } }
		public int TimerCounter { get { return _TimerCounter; } set { _TimerCounter = value; } }
	}
}
