/*
 * A MonoBehaviour that implements ILogger by forwarding each method to Unity's matching Debug
 * call. When enabled, it runs LogUtility under five logger and level settings. Each round prints
 * the current logger type and level, then calls every LogUtility overload, so the console shows
 * what each setting lets through. It changes LogUtility's global state and leaves it with no
 * logger and level Error.
 */
using UnityEngine;

namespace Program_BaseScript {
	public class LogUtilityTester : MonoBehaviour, ILogger{

		public void Log(string message)
        {
			Debug.Log(message);
        }

		public void Log(string message, params object[] args)
		{
			Debug.LogFormat(message, args);
		}
		public void LogWarning(string message)
		{
			Debug.LogWarning(message);
		}
		public void LogWarning(string message, params object[] args)
		{
			Debug.LogWarningFormat(message, args);
		}
		public void LogError(string message)
		{
			Debug.LogError(message);
		}
		public void LogError(string message, params object[] args)
		{
			Debug.LogErrorFormat(message, args);
		}
		void OnEnable()
        {
			// The first round uses whatever logger and level LogUtility already holds.
			Test();
			Debug.Log("=========================================================");
			// SetLevel keeps the current logger; at Warn the three Log calls are dropped.
			LogUtility.SetLevel(LogUtility.LogType.Warn);
			Test();
			Debug.Log("=========================================================");
			LogUtility.SetLevel(LogUtility.LogType.Error);
			Test();
			Debug.Log("=========================================================");
			// Installs this component as the logger. Its methods also print through Debug, so the
			// output looks the same but LoggerType changes.
			LogUtility.SetLogger(this, LogUtility.LogType.Log);
			Test();
			Debug.Log("=========================================================");
			// Clearing the logger returns to Debug, and at Error only the three error calls print.
			LogUtility.SetLogger(null, LogUtility.LogType.Error);
			Test();
		}

		void Test()
		{
			Debug.LogFormat("Logger Type: {0}", LogUtility.LoggerType);
			Debug.LogFormat("Level: {0}", LogUtility.Level);
			LogUtility.Log("Log Test");
			LogUtility.Log("Log Test, argsNumber: {0}", 1);
			LogUtility.LogFormat("LogFormat Test, argsNumber: {0}", 1);

			LogUtility.LogWarning("LogWarning Test");
			LogUtility.LogWarning("LogWarning Test, argsNumber: {0}", 1);
			LogUtility.LogWarningFormat("LogWarningFormat Test, argsNumber: {0}", 1);

			LogUtility.LogError("LogError Test");
			LogUtility.LogError("LogError Test, argsNumber: {0}", 1);
			LogUtility.LogErrorFormat("LogErrorFormat Test, argsNumber: {0}", 1);
		}
	}
}
