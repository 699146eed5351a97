/*
 * Offers an idle timer whose constructors and whose start, stop, reset, backlight and suspend
 * calls all have empty bodies on this platform. Callers can invoke them freely and none has any
 * side effect. Timer_Tick only forwards to the empty ResetTimer.
 */
using System;
using System.Windows.Forms;

namespace MelviZa.Device
{
	/// <summary>
	/// Idle timer for the device. All operations have no effect on this platform.
	/// </summary>
	public class IdleTimer
	{
		/// <summary>
		/// Initial the instance with the given interval in ms.
		/// </summary>
		public IdleTimer(int milisec)
		{
		}
		/// <summary>
		/// Initial the instance with defult 10000 ms.
		/// </summary>
		public IdleTimer() : this(10000)
		{
		}

		/// <summary>
		/// Reset the idle timer .
		/// </summary>
		public static void ResetTimer()
		{
		}

        public static void TurnOffBackLight()
        {
        }

		public static void Suspend()
		{
		}

		/// <summary>
		/// Start the timer.
		/// </summary>
		public void StartTimer()
		{
		}

		/// <summary>
		/// Stop the timer.
		/// </summary>
		public void StopTimer()
		{

		}

		private void Timer_Tick(object sender, EventArgs e)
		{
			ResetTimer();
		}

	}
}
