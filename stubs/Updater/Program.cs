// Stand-in for the launcher updater (Hackshield_Updater.exe) that the launcher's UpdateManager
// starts with "/m_pid<launcher pid>", the downloaded launcher and the launcher to replace. It waits
// for that process to end, puts the downloaded launcher in place and starts it with
// "/m_pid<updater pid>" as its second argument, which the new launcher waits on.
using System;
using System.Diagnostics;
using System.IO;

namespace Valvoto.Stubs.Updater
{
    public static class Program
    {
        private const string PidArgument = "/m_pid";

        public static int Main(string[] args)
        {
            if (args.Length < 3 || !args[0].StartsWith(PidArgument) || !int.TryParse(args[0].Substring(PidArgument.Length), out int pid))
            {
                Console.Error.WriteLine("usage: Hackshield_Updater /m_pid<pid> <downloaded launcher> <launcher>");
                return 2;
            }

            try
            {
                Process.GetProcessById(pid).WaitForExit();
            }
            catch (ArgumentException)
            {
                // The launcher has already ended.
            }

            File.Copy(args[1], args[2], true);
            var launcher = new ProcessStartInfo(args[2]) { UseShellExecute = false };
            launcher.ArgumentList.Add("/updated");
            launcher.ArgumentList.Add(PidArgument + Environment.ProcessId);
            Process.Start(launcher);
            return 0;
        }
    }
}
