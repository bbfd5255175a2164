using System;
using Sentry;
using Valvoto.Launcher.Config;

namespace Valvoto.Launcher.Utilities.ErrorHandler
{
    /// <summary>
    /// Sends errors to Sentry. The client starts on the first error once the configuration names
    /// a DSN (Sentry.Dsn); without one nothing is sent.
    /// </summary>
    public static class ExceptionHandler
    {
        private static readonly object InitLock = new object();

        public static void HandleException(Exception exception, string errorCode, string complexCode)
        {
            if (exception == null)
            {
                return;
            }

            lock (InitLock)
            {
                string dsn = ConfigManager.Get<string>("Sentry.Dsn");
                if (!SentrySdk.IsEnabled && !string.IsNullOrWhiteSpace(dsn))
                {
                    SentrySdk.Init(dsn);
                }
            }

            SentrySdk.CaptureException(exception, scope =>
            {
                scope.SetTag("error_code", errorCode ?? string.Empty);
                scope.SetTag("complex_code", complexCode ?? string.Empty);
            });
        }

        /// <summary>
        /// Waits up to five seconds for the errors not yet sent.
        /// </summary>
        public static void FlushSentry()
        {
            SentrySdk.Flush(TimeSpan.FromSeconds(5));
        }
    }
}
