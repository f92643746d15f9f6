using System;
using System.Diagnostics;
using System.Collections.Generic;

namespace CyveTix.Diagnostics
{
	/// <summary>
	/// Implements a standard singleton pattern.
	/// http://csharpindepth.com/Articles/General/Singleton.aspx
	/// </summary>
	internal class DebugEngine
	{
		/// <summary>
		/// Lazy makes only the instance creation thread-safe; the timer fields below are updated
		/// without locking.
		/// </summary>
		private static readonly Lazy<DebugEngine> _instance = new Lazy<DebugEngine>(() => new DebugEngine());

		readonly Dictionary<string, Stopwatch> _timers = new Dictionary<string, Stopwatch>();
		Stopwatch _timer;
		bool _httpTracing;

		/// <summary>
		/// Prevents a default instance of the <see cref="DebugEngine"/> class from being created.
		/// </summary>
		DebugEngine()
		{
		}

		public static DebugEngine Instance
		{
			get { return _instance.Value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="DebugEngine"/> is debugging.
		/// </summary>
		/// <value><c>true</c> if is debugging; otherwise, <c>false</c>.</value>
		internal bool IsDebugging { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="DebugEngine"/> is tracing HTTP traffic.
		/// </summary>
		/// <value><c>true</c> if is tracing HTTP traffic; otherwise, <c>false</c>.</value>
		internal bool IsHttpTracing { get; set; }

		/// <summary>
		/// Starts timing.
		/// </summary>
		/// <param name="identifier">Identifier.</param>
		public void StartTiming(string identifier)
		{
			// A null or empty identifier uses the single unnamed timer instead of the dictionary.
			if (string.IsNullOrEmpty(identifier))
			{
				if (_timer != null)
				{
					// Passing the empty identifier clears the running unnamed timer before a new
					// one replaces it.
					StopTiming(identifier);
				}

				_timer = Stopwatch.StartNew();
			}
			else
			{
				if (_timers.ContainsKey(identifier))
				{
					// Stopping and removing first keeps the Add below from throwing on a repeated
					// identifier, so restarting an id discards its earlier timing.
					StopTiming(identifier);
				}

				_timers.Add(identifier, Stopwatch.StartNew());
			}
		}

		/// <summary>
		/// Stops the timing.
		/// </summary>
		/// <param name="identifier">Identifier.</param>
		public void StopTiming(string identifier)
		{
			if (string.IsNullOrEmpty(identifier))
			{
				if (_timer != null)
				{
					_timer.Stop();
					TimeSpan time = _timer.Elapsed;
					_timer = null;
				}
			}
			else
			{
				// Stopping an identifier that was never started, or was already stopped, does
				// nothing.
				if (_timers.ContainsKey(identifier))
				{
					var timer = _timers[identifier];
					timer.Stop();
					TimeSpan time = timer.Elapsed;

					_timers.Remove(identifier);
				}
			}
		}
	}

	/// <summary>
	/// Implements functions for quickly writing debug information on the webservice output console in debug mode only.
	/// </summary>
	public static class DebugFunctions
	{
		/// <summary>
		/// Sets the debugging.
		/// </summary>
		/// <param name="debugging">If set to <c>true</c> debugging.</param>
		public static void SetDebugging(bool debugging)
		{
			DebugEngine dbg = DebugEngine.Instance;
			if (dbg != null)
			{
				dbg.IsDebugging = debugging;
			}
		}

		/// <summary>
		/// Gets a value indicating whether debugging is enabled.
		/// </summary>
		/// <value><c>true</c> if is debugging; otherwise, <c>false</c>.</value>
		public static bool IsDebugging
		{
			get
			{
				DebugEngine dbg = DebugEngine.Instance;
				return dbg != null && dbg.IsDebugging;
			}
		}

		public static bool IsHttpTracing
		{
			get
			{
				// The getter reports false unless debugging is also on, while the setter stores
				// the value regardless.
				if (IsDebugging)
				{
					DebugEngine dbg = DebugEngine.Instance;
					if (dbg != null)
					{
						return dbg.IsHttpTracing;
					}
				}

				return false;
			}
			set
			{
				DebugEngine dbg = DebugEngine.Instance;
				if (dbg != null)
				{
					dbg.IsHttpTracing = value;
				}
			}
		}

		/// <summary>
		/// Starts timing the code execution.
		/// </summary>
		public static void StartTiming()
		{
			if (IsDebugging)
			{
				DebugEngine dbg = DebugEngine.Instance;
				dbg?.StartTiming(string.Empty);
			}
		}

		/// <summary>
		/// Starts timing the code execution with a specific identifier.
		/// </summary>
		/// <param name="identifier">Identifier.</param>
		public static void StartTiming(string identifier)
		{
			if (IsDebugging)
			{
				DebugEngine dbg = DebugEngine.Instance;
				dbg?.StartTiming(identifier);
			}
		}

		/// <summary>
		/// Stops the timing.
		/// </summary>
		public static void StopTiming()
		{
			if (IsDebugging)
			{
				DebugEngine dbg = DebugEngine.Instance;
				dbg?.StopTiming(string.Empty);
			}
		}

		/// <summary>
		/// Stops the timing.
		/// </summary>
		/// <param name="identifier">Identifier.</param>
		public static void StopTiming(string identifier)
		{
			// With debugging off this does nothing, so a timer started while debugging stays in
			// the dictionary until the same id is started again.
			if (IsDebugging)
			{
				DebugEngine dbg = DebugEngine.Instance;
				dbg?.StopTiming(identifier);
			}
		}
	}
}
