/*
 * Keeps one process-wide elapsed time as a stopwatch plus a loaded offset, so a time restored with
 * Set keeps counting up from there once Start is called again.
 */
using System;
using System.Diagnostics;

namespace PelroVex
{
	public static class CTTimer
	{
		private static Stopwatch _timer;
		private static TimeSpan _loadedTime;

		static CTTimer()
		{
			_timer = new Stopwatch();
			_loadedTime = TimeSpan.Zero;
		}

		public static void Start()
		{
			_timer.Start();
		}

		public static void Pause()
		{
			_timer.Stop();
		}

		public static void Reset()
		{
			_loadedTime = TimeSpan.Zero;
			_timer.Reset();		
		}

		public static void Set(string time)
		{
			_loadedTime = TimeSpan.Parse(time);
			// Reset also stops the stopwatch, so Start must follow.
			_timer?.Reset();
		}

		public static TimeSpan GetElapsed()
		{
			// Example: Set("01:30:00"), then five running minutes gives 01:35:00.
			return _timer.Elapsed + _loadedTime;
		}

		public static string GetElapsedText()
		{
			return GetElapsed().ToString(@"hh\:mm\:ss");
		}
	}
}
