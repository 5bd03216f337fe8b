// Stand-in for Microsoft.AppCenter.Crashes: errors are logged, no report is ever kept or sent.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.AppCenter.Crashes
{
    public enum UserConfirmation { DontSend, Send, AlwaysSend }

    public class AndroidErrorDetails
    {
        public string ThreadName { get; set; }
    }

    public class ErrorReport
    {
        public Exception Exception { get; set; }
        public AndroidErrorDetails AndroidDetails { get; set; }
    }

    public class ErrorAttachmentLog
    {
        public string Text { get; private set; }
        public string FileName { get; private set; }

        public static ErrorAttachmentLog AttachmentWithText(string text, string fileName) =>
            new ErrorAttachmentLog { Text = text, FileName = fileName };
    }

    public class SendingErrorReportEventArgs : EventArgs { public ErrorReport Report { get; set; } }
    public class SentErrorReportEventArgs : EventArgs { public ErrorReport Report { get; set; } }
    public class FailedToSendErrorReportEventArgs : EventArgs
    {
        public ErrorReport Report { get; set; }
        public Exception Exception { get; set; }
    }

    public static class Crashes
    {
        /// <summary>
        /// Nothing here raises these events or calls the callbacks below, as the real Crashes does
        /// while handling reports.
        /// </summary>
        public static event EventHandler<SendingErrorReportEventArgs> SendingErrorReport;
        public static event EventHandler<SentErrorReportEventArgs> SentErrorReport;
        public static event EventHandler<FailedToSendErrorReportEventArgs> FailedToSendErrorReport;

        public static Func<ErrorReport, IEnumerable<ErrorAttachmentLog>> GetErrorAttachments { get; set; }
        public static Func<ErrorReport, bool> ShouldProcessErrorReport { get; set; }
        public static Func<bool> ShouldAwaitUserConfirmation { get; set; }

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments) =>
            AppCenterLog.Info("Crashes", "TrackError: " + exception);

        /// <summary>
        /// Fixed false and null: no crash is ever recorded between sessions here.
        /// </summary>
        public static Task<bool> HasCrashedInLastSessionAsync() => Task.FromResult(false);

        public static Task<ErrorReport> GetLastSessionCrashReportAsync() => Task.FromResult<ErrorReport>(null);

        public static void NotifyUserConfirmation(UserConfirmation confirmation) =>
            AppCenterLog.Info("Crashes", "NotifyUserConfirmation: " + confirmation);
    }
}
