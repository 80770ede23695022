/*
 * Sends log, warning and error messages to an ILogger that the caller sets, or to Unity's Debug
 * methods while none is set. One static Level filters every call: a message goes out only when its
 * severity is at least Level. So Log (0) lets everything through and Error (2) lets only errors
 * through. Logger and Level are global shared state. The args overloads of Log, LogWarning and
 * LogError just forward to the matching Format method.
 */
using UnityEngine;

namespace Program_BaseScript {
	public static class LogUtility {

		/// <summary>
		/// The enumeration of log type which supports normal log and logWarning and logError.
		/// </summary>
		public enum LogType {
			Log = 0,
			Warn = 1,
			Error = 2,
		}

		public static ILogger Logger { get; private set; }

		/// <summary>
		/// Until it is set, Level holds the enum default, Log (0), so every message passes.
		/// </summary>
		public static LogType Level { get; private set; }
		/// <summary>
		/// Gives the type of whichever logger messages currently reach, falling back to the type of
		/// Unity's default logger when none is set.
		/// </summary>
		public static System.Type LoggerType
		{
			get
			{
				if(Logger == null)
				{
					return Debug.unityLogger.GetType();
				}
				else
				{
					return Logger.GetType();
				}
			}
		}

		/// <summary>
		/// Passing null as logger brings back the Debug fallback.
		/// </summary>
		public static void SetLogger(ILogger logger, LogType level)
		{
			SetLogger(logger);
			Level = level;
		}

		public static void SetLogger(ILogger logger)
		{
			Logger = logger;
		}

		public static void SetLevel(LogType level)
		{
			Level = level;
		}

		public static void Log(string message)
		{
			// Example: with Level set to Warn (1), the test 0 >= 1 is false, so the message is
			// dropped.
			if(LogType.Log >= Level)
			{
				if(Logger != null)
				{
					Logger.Log(message);
				}
				else
				{
					Debug.Log(message);
				}
			}
		}

		public static void Log(string message, params object[] args)
		{
			LogFormat(message, args);
		}

		public static void LogFormat(string message, params object[] args)
		{
			if(LogType.Log >= Level)
			{
				if(Logger != null)
				{
					Logger.Log(message, args);
				}
				else
				{
					Debug.LogFormat(message, args);
				}
			}
		}

		public static void LogWarning(string message)
		{
			if(LogType.Warn >= Level)
			{
				if(Logger != null)
				{
					Logger.LogWarning(message);
				}
				else
				{
					Debug.LogWarning(message);
				}
			}
		}

		public static void LogWarning(string message, params object[] args)
		{
			LogWarningFormat(message, args);
		}

		public static void LogWarningFormat(string message, params object[] args)
		{
			if(LogType.Warn >= Level)
			{
				if(Logger != null)
				{
					Logger.LogWarning(message, args);
				}
				else
				{
					Debug.LogWarningFormat(message, args);
				}
			}
		}

		public static void LogError(string message)
		{
			if(LogType.Error >= Level)
			{
				if(Logger != null)
				{
					Logger.LogError(message);
				}
				else
				{
					Debug.LogError(message);
				}
			}
		}

		public static void LogError(string message, params object[] args)
		{
			LogErrorFormat(message, args);
		}

		public static void LogErrorFormat(string message, params object[] args)
		{
			// No named LogType is above Error, so errors pass at every named level.
			if(LogType.Error >= Level)
			{
				if(Logger != null)
				{
					Logger.LogError(message, args);
				}
				else
				{
					Debug.LogErrorFormat(message, args);
				}
			}
		}
	}
}
