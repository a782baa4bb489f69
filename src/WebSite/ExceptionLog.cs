using System;
using System.Threading;
using System.Web;

/// <summary>Writes errors to the "errors" log file (App_Data\Logs).</summary>
public static class ExceptionLog
{
    public static void Log(string message, Exception ex, bool alsoStartup = false)
    {
        if (ex is ThreadAbortException)
        {
            // A Response.End or Redirect caught by a page's catch: the request is over. Mono at
            // times loses the abort that should end it when the catch is left, and goes on to the
            // handler, so the request is marked complete here too.
            HttpContext.Current?.ApplicationInstance?.CompleteRequest();
        }
        var text = message + Environment.NewLine + ex;
        Pos.LogFile.Log("errors", text);
        if (alsoStartup)
        {
            Pos.LogFile.Log("startup", "ERROR: " + message + " " + ex.Message);
        }
    }

    /// <summary>Mails an error report to the shop's address.</summary>
    public static void SendErrorEmail(string subject, string errors) =>
        Oblelor.SendEmail.Send(Pos.Shared.Settings.Current.Email ?? "noreply@localhost", subject, "<pre>" + HttpUtility.HtmlEncode(errors) + "</pre>");
}
