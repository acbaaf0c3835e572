using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace BradaVan;

/// <summary>
/// Utility class to log important messages.
/// </summary>
public static class Log
{
	/// <summary>
	/// Gets or sets whether or not to include a time marker at the beginning of the log.
	/// </summary>
	public static bool WriteDate { get; set; } = true;

	/// <summary>
	/// Gets or sets the logger's global log level. Logs at levels above this one will not be logged - though still may be logged in the file if their level is greater than <see cref="Log.FileLevel" />.
	/// </summary>
	public static LogLevel GlobalLevel { get; set; } = LogLevel.Info;

	/// <summary>
	/// Gets or sets the logger's file log level. Logs at levels above this one will not be logged in the file - though still may be logged if their level is greater than <see cref="Log.GlobalLevel" />.
	/// </summary>
	public static LogLevel FileLevel { get; set; } = LogLevel.Info;


	/// <summary>
	/// Gets and sets the logger's log file. Set to <c>null</c> to disable log files.
	/// </summary>
	/// <remarks>This doesn't affect the log in the log out event.</remarks>
	public static string? LogFile {
		get => logFile;
		set {
			// Setting the same path again does nothing, so the current file is not wiped.
			if(logFile != value) {
				logFile = value;
				if(logFile != null) {
					string? logDir = Path.GetDirectoryName(logFile);
					if(File.Exists(logFile)) {
						// An existing file at the new path is deleted, so each log session starts
						// empty.
						File.Delete(logFile);
					} else if(logDir != null) {
						if(!Directory.Exists(logDir)) Directory.CreateDirectory(logDir);
					}
				}
			}
		}
	}

	/// <summary>
	/// Gets whether the logger has a log file set.
	/// </summary>
	public static bool HasLogFile => LogFile != null;

	/// <summary>
	/// Triggered whenever a message is logged.
	/// </summary>
	public static event Action<LogLevel, string>? Out;

	/// <summary>
	/// Static contructor for Logger.
	/// </summary>
	static Log() {
		logFile = null;

		Log.Out += (_, m) => Trace.WriteLine(m);
	}

	/// <summary>
	/// Sets the log files directory.
	/// </summary>
	/// <param name="dir">The directory to set the log files in or <c>null</c> to disable log files.</param>
	/// <remarks>
	/// This will delete the logs in the given directory that are older than <see cref="Log.LifeSpan" />.
	/// </remarks>
	public static void SetLogsDir(string? dir) {
		if(dir != null) {
			if(!Directory.Exists(dir)) {
				Directory.CreateDirectory(dir);
			} else {
				// Delete files
				foreach(string file in Directory.EnumerateFiles(dir, "*.log")) {
					// Age is judged by creation time against LifeSpan, seven days by default.
					if(DateTime.Now - File.GetCreationTime(file) > LifeSpan)
						File.Delete(file);
				}
			}
			string latestLog = Path.Combine(dir, "Latest.log");

			// Save past log
			if(File.Exists(latestLog)) {
				// The old Latest.log is renamed by its creation date, adding -1, -2 and so on on
				// clashes, such as 2-1 style names like "date-1.log".
				string newFile = File.GetCreationTime(latestLog).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
				string newPath = Path.Combine(dir, newFile + ".log");

				int i = 0;
				while(File.Exists(newPath)) {
					i++;
					newPath = Path.Combine(dir, newFile + "-" + i + ".log");
				}

				// Must move before LogFile is set, because setting it deletes any existing
				// Latest.log.
				File.Move(latestLog, newPath);
			}

			Log.LogFile = latestLog;
		} else {
			Log.LogFile = null;
		}
	}

	/// <summary>
	/// Gets or sets the lifespan of the log files kept in the logs directory.
	/// </summary>
	public static TimeSpan LifeSpan { get; set; } = TimeSpan.FromDays(7);


	/// <summary>
	/// Logs something at the info level.
	/// </summary>
	/// <param name="message">The message as a string</param>
	public static void Info(string message) => LogLine(null, LogLevel.Info, message);


	/// <summary>
	/// Logs something at the warning level.
	/// </summary>
	/// <param name="message">The message as a string</param>
	public static void Warn(string message) => LogLine(null, LogLevel.Warn, message);


	/// <summary>
	/// Logs something at the error level.
	/// </summary>
	/// <param name="message">The message as a string</param>
	public static void Error(string message) => LogLine(null, LogLevel.Error, message);


	/// <summary>
	/// Logs something at the info level.
	/// </summary>
	/// <param name="module">The module name.</param>
	/// <param name="message">The message as a string</param>
	public static void Info(string module, string message) => LogLine(module, LogLevel.Info, message);


	/// <summary>
	/// Logs something at the warning level.
	/// </summary>
	/// <param name="module">The module name.</param>
	/// <param name="message">The message as a string</param>
	public static void Warn(string module, string message) => LogLine(module, LogLevel.Warn, message);


	/// <summary>
	/// Logs something at the error level.
	/// </summary>
	/// <param name="module">The module name.</param>
	/// <param name="message">The message as a string</param>
	public static void Error(string module, string message) => LogLine(module, LogLevel.Error, message);

	private static string? logFile;

	/// <summary>
	/// Format and forward the log to event listeners, also writing it to the log file.
	/// </summary>
	private static void LogLine(string? module, LogLevel level, string message) {
		DateTime now = DateTime.Now;

		string lvl = (module != null ? module + "/" : "") + level.ToString().ToUpper();
		string _message;

		if(Log.WriteDate)
			_message = $"[{now.Hour:d2}:{now.Minute:d2}:{now.Second:d2}] [{lvl}] {message}";
		else
			_message = $"[{lvl}] {message}";

		// Lower LogLevel values are treated as more severe; a message goes out when its level is
		// at or below the threshold.
		if(Log.GlobalLevel >= level) {
			// Never null, because the static constructor always adds the Trace listener.
			Log.Out!(level, _message);
		}

		if(Log.FileLevel >= level && LogFile != null) {
			try {
				// Write errors are dropped so logging never throws to the caller.
				File.AppendAllText(Log.LogFile, _message + "\n");
			} catch(IOException) { }
		}
	}
}
