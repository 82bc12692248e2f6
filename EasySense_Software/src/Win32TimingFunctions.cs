using System;
using System.Runtime.InteropServices;

namespace EasySense_Software
{
	/// <summary>
	/// winmm.dll function declarations and supplemental types used for running high-resolution timer
	/// </summary>
	public sealed class Win32TimingFunctions
	{
		/// <summary>
		/// The TIMECAPS structure describes the timer resolution capabilities.
		/// <para>Call the timeGetDevCaps function to determine the supported minimum and maximum 
		/// resolution values.</para>
		/// </summary>
		public struct TIMECAPS {
			/// <summary>
			/// Specifies the minimum supported resolution, in milliseconds.
			/// </summary>
			public uint wPeriodMin;
			/// <summary>
			/// Specifies the maximum supported resolution, in milliseconds.
			/// </summary>
			public uint wPeriodMax; 
		}

		/// <summary>
		/// Event is periodic or one-shot
		/// </summary>
		public enum EVENT_TYPE : uint {
			/// <summary>
			/// One Shot.
			/// </summary>
			TIME_ONESHOT = 0,
			/// <summary>
			/// Periodic.
			/// </summary>
			TIME_PERIODIC = 1
		}

		/// <summary>
		/// What type of event is to be called
		/// </summary>
		public enum CALLBACK_TYPE : uint {
			/// <summary>
			/// Callback occurs on a function call
			/// </summary>
			TIME_CALLBACK_FUNCTION	= 0x0000,
			/// <summary>
			/// Callback causes an event to be set
			/// </summary>
			TIME_CALLBACK_EVENT_SET = 0x0010,
			/// <summary>
			/// Callback causes an event pulse to occur
			/// </summary>
			TIME_CALLBACK_EVENT_PULSE = 0x0020
		}
		

		/// <summary>
		/// Prototype of the multimedia timer callback.  The caller 
		/// can pass to timeSetEvent a procedure instance for this
		/// prototype
		/// </summary> 
		public delegate void TIMECALLBACK(uint wTimerID, uint msg, uint dwUser, uint dw1, uint dw2);

		/// <summary>
		/// The timeSetEvent function starts a specified timer event. The
		/// multimedia timer runs in its own thread.
		/// </summary>
		/// <param name="uDelay">Event delay, in milliseconds. If this value is not in the range
		/// of the minimum and maximum event delays supported by the timer, the function
		/// returns an error</param>
		/// <param name="uResolution">Resolution of the timer event, in milliseconds. The resolution 
		/// increases with smaller values; a resolution of 0 indicates periodic 
		/// events should occur with the greatest precision. The accuracy of the 
		/// timer depends on the capabilities of the hardware and platform.</param>
		/// <param name="lpFunction">Pointer to a callback function that is called once upon expiration
		/// of a single event or periodically upon expiration of periodic events.</param>
		/// <param name="dwUser">32-bit user data supplied to the callback.</param>
		/// <param name="uFlags">Timer event type.</param>
		/// <returns></returns>
		/// <remarks>SetTimerEvent: Use the SetTimerEvent function to start a millisecond timer event. 
		/// When the timer expires, the specified callback function is called. If the timer event
		/// is one-shot, it is killed before the callback function is called. 
		/// 
		/// Windows NT/2000: The callback function will be called in a worker thread from the thread pool.</remarks>
		[DllImport("winmm.dll")] public static extern uint timeSetEvent(
			uint uDelay,
			uint uResolution,
			TIMECALLBACK lpFunction,
			IntPtr dwUser,
			EVENT_TYPE uFlags );
		 
		/// <summary>
		/// The timeKillEvent function cancels a specified timer event. 
		/// </summary>
		/// <param name="uTimerID">Identifier for the event to be canceled, as returned by the 
		/// TimeSetEvent function.</param>
		/// <returns></returns>
		[DllImport("winmm.dll")] public static extern uint timeKillEvent(
			uint uTimerID);

		/// <summary>
		/// The timeBeginPeriod function requests a minimum resolution for periodic timers.
		/// </summary>
		/// <param name="uPeriod">Minimum timer resolution, in milliseconds, for the application or device driver.
		/// A lower value specifies a higher (more accurate) resolution</param>
		/// <returns></returns>
		/// <remarks>Windows NT/2000: A thread can call timeBeginPeriod multiple times if it
		/// requires a higher resolution than previously.</remarks>
		[DllImport("winmm.dll")] public static extern uint timeBeginPeriod( uint uPeriod);

		/// <summary>
		/// The timeEndPeriod function clears a previously set minimum timer 
		/// resolution. 
		/// </summary>
		/// <param name="uPeriod">Minimum timer resolution specified in a previous call 
		/// to the TimeBeginPeriod function.</param>
		/// <returns></returns>
		[DllImport("winmm.dll")] public static extern uint timeEndPeriod(uint uPeriod);		
    

	}
}
