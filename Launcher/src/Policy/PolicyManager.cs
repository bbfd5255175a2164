using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Valvoto.Launcher.Config;

namespace Valvoto.Launcher.Policy
{
    /// <summary>
    /// The launcher's run policies: one launcher at a time, and no more game clients than allowed.
    /// </summary>
    public static class PolicyManager
    {
        private const string LaunchMutexName = "Valvoto.Launcher.Policy.Launch";

        private static readonly object SlotLock = new object();
        private static readonly Dictionary<int, Process> Slots = new Dictionary<int, Process>();
        private static Mutex? _launchMutex;

        /// <summary>
        /// Keeps the start-up arguments in the configuration as "StartUpArgs".
        /// </summary>
        public static void CheckStartUpArgs(string[] args)
        {
            ConfigManager.Set("StartUpArgs", args);
        }

        /// <summary>
        /// False while another launcher holds the launcher's named mutex; otherwise takes it and
        /// answers true.
        /// </summary>
        public static bool CheckLaunchDuplicate()
        {
            var mutex = new Mutex(true, LaunchMutexName, out bool createdNew);
            if (!createdNew)
            {
                mutex.Dispose();
                return false;
            }

            _launchMutex = mutex;
            return true;
        }

        public static void ReleaseMutex()
        {
            if (_launchMutex != null)
            {
                _launchMutex.ReleaseMutex();
                _launchMutex.Dispose();
                _launchMutex = null;
            }
        }

        /// <summary>
        /// When more processes of that name run than allowed, ends the newest extra ones. With no
        /// name there are no game processes of that name, so none ends.
        /// </summary>
        public static void CheckMultiClientPolicy(string processName, int allowedCount)
        {
            if (string.IsNullOrEmpty(processName))
                return;

            var oldestFirst = Process.GetProcessesByName(processName).OrderBy(StartTimeOf);
            foreach (var process in oldestFirst.Skip(allowedCount))
            {
                try
                {
                    process.Kill();
                }
                catch (Exception)
                {
                    // Already ended, or not ours to end.
                }
            }
        }

        /// <summary>
        /// The 1-based slots of the running clients of that name that GameStart started.
        /// </summary>
        public static List<int> GetOccupiedSlots(string processName)
        {
            lock (SlotLock)
            {
                return Slots.Where(slot => !slot.Value.HasExited && slot.Value.ProcessName == processName)
                    .Select(slot => slot.Key)
                    .ToList();
            }
        }

        internal static void OccupySlot(int slot, Process process)
        {
            lock (SlotLock)
            {
                Slots[slot] = process;
            }
        }

        private static DateTime StartTimeOf(Process process)
        {
            try
            {
                return process.StartTime;
            }
            catch (Exception)
            {
                return DateTime.MinValue;
            }
        }
    }
}
