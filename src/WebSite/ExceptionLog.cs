using System;

/// <summary>Writes errors to the "errors" log file (App_Data\Logs).</summary>
public static class ExceptionLog
{
    public static void Log(string message, Exception ex, bool alsoStartup = false)
    {
        var text = message + Environment.NewLine + ex;
        Pos.LogFile.Log("errors", text);
        if (alsoStartup)
        {
            Pos.LogFile.Log("startup", "ERROR: " + message + " " + ex.Message);
        }
    }
}
