using System;
using System.Net.Http;
using System.Threading.Tasks;
using Valvoto.Launcher.Utilities.ErrorHandler;

namespace Valvoto.Launcher.Utilities.Net
{
    /// <summary>
    /// A last check of an address the launcher could not reach; a failure is sent with the
    /// error reports.
    /// </summary>
    public static class NetworkHealthCheck
    {
        /// <summary>
        /// The running check, if any.
        /// </summary>
        public static Task? HealthCheckTask { get; private set; }

        internal static void Start(string url)
        {
            HealthCheckTask = Task.Run(async () =>
            {
                try
                {
                    using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
                    using var response = await client.GetAsync(url);
                    response.EnsureSuccessStatusCode();
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex, nameof(NetworkHealthCheck), url);
                }
            });
        }
    }
}
