using System;
using System.Threading.Tasks;
using Reporter = Valvoto.Launcher.Reporter.Main;

namespace ReporterExample
{
    /// <summary>
    /// Sends one metrics report and one MID report to the address given as the first argument,
    /// with the key given as the second, and prints what the library returns.
    /// </summary>
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            string url = args.Length > 0 ? args[0] : "http://127.0.0.1:8080/report";
            string key = args.Length > 1 ? args[1] : "sample-api-key";

            Console.WriteLine("mid: " + Reporter.MID);

            var metrics = await Reporter.ReportSysMetrics(key, url + "/metrics", "mono", "example report", "1.0.0", "example_client", "1");
            foreach (var entry in metrics)
                Console.WriteLine("metrics " + entry.Key + ": " + entry.Value);

            Console.WriteLine("mid report: " + await Reporter.ReportMID(key, url, "mono", "example report"));
        }
    }
}
