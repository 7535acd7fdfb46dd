using System;
using System.Diagnostics;
using SolvoTro.Logging;

namespace LoggingExample
{
	/// <summary>
	/// Logs through the "app" handler that App.config sets up: the console shows info and higher
	/// with a date, the file sink rotates in logs/, and warnings go to the event log.
	/// </summary>
	class Program
	{
		static void Main(string[] args)
		{
			Trace.Listeners.Add(new SimpleTraceListener("app"));

			LogManager.Log("app", Level.DEBUG, "a debug message");
			LogManager.Log("app", Level.INFO, "an info message");
			LogManager.Log("app", Level.WARNING, "a warning message");
			LogManager.Log("app", Level.ERROR, "an error message", new InvalidOperationException("the cause"));
			Trace.WriteLine("a trace line");
			Console.WriteLine("CanLog(app, DEBUG), true as the file sink takes all levels: " + LogManager.CanLog("app", Level.DEBUG));
		}
	}
}
