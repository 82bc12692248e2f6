using System;
using System.Runtime.InteropServices;

namespace VisionInterface
{
	// The following is a wrapper class of the multimedia timing functions (timeSetEvent,
	// timeKillEvent, timeBeginPeriod, and timeEndPeriod).

	// Multimedia timer functions are defined as callback functions. For example,
	// a user can periodically call a function every 100 ms. The functions
	// that you specify can be called once or many times after the specified time
	// delay expires. 

	public sealed class Win32TimingFunctions
	{

		// TimerProc is the application-defined callback function prototype used
		// with the timeSetEvent function. It is not a library function. The
		// flags parameter of timeSetEvent specifies whether timeSetEvent uses the
		// callback function or a Windows event object--if it uses a callback
		// function, the values dwUser, msg, dw1, and dw2 are passed to the callback.
		// wTimerID is the timer's identifier.
		public delegate void TIMECALLBACK(uint wTimerID, uint msg, uint dwUser, uint dw1, uint dw2);
		/// <summary>
		/// The flags word of timeSetEvent holds one value from this enum and one from EVENT_TYPE,
		/// joined with a bitwise OR; their bits never overlap, so TIME_CALLBACK_EVENT_SET |
		/// TIME_PERIODIC gives 0x0011.
		/// </summary>
		public enum CALLBACK_TYPE : uint
		{
			TIME_CALLBACK_FUNCTION = 0x0000,    /* callback is function */
			TIME_CALLBACK_EVENT_SET = 0x0010,   /* callback is event - use SetEvent */
			TIME_CALLBACK_EVENT_PULSE = 0x0020   /* callback is event - use PulseEvent */
		}

		public enum EVENT_TYPE : uint
		{
			/// <summary>
			/// Zero, so a flags word without TIME_PERIODIC fires only once.
			/// </summary>
			TIME_ONESHOT = 0x0000,  /* program timer for single event */
			TIME_PERIODIC = 0x0001   /* program for continuous periodic event */
		}
		// Create a timer event
		[DllImport("mmtimer.dll")]
		public static extern uint timeSetEvent(
			uint uDelay,
			uint uResolution,
			TIMECALLBACK lpFunction,
			IntPtr dwUser,
			EVENT_TYPE uFlags);

		// Remove previously created timer
		[DllImport("mmtimer.dll")]
		public static extern uint timeKillEvent(uint uTimerID);

		/// <summary>
		/// Field order must stay as shown, because the fields are read in sequence from the native
		/// layout.
		/// </summary>
		public struct TIMECAPS
		{
			/// <summary>
			/// Smallest period in milliseconds that timeBeginPeriod accepts; each timeBeginPeriod
			/// call is paired with a timeEndPeriod call using the same value.
			/// </summary>
			public uint wPeriodMin;
			public uint wPeriodMax;
		}
		// Reserve the minimum resolution/period (in ms) for a multimedia timer
		[DllImport("mmtimer.dll")]
		public static extern uint timeBeginPeriod(uint uPeriod);

		// Release a previously reserved minimum resolution/period
		[DllImport("mmtimer.dll")]
		public static extern uint timeEndPeriod(uint uPeriod);

	}

}
