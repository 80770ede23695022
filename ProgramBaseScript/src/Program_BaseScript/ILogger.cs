namespace Program_BaseScript
{
    /// <summary>
    /// A custom logger that LogUtility sends its output to.
    /// </summary>
    public interface ILogger
    {
        void Log(string message);
        void Log(string message, params object[] args);
        void LogWarning(string message);
        void LogWarning(string message, params object[] args);
        void LogError(string message);
        void LogError(string message, params object[] args);
    }
}
