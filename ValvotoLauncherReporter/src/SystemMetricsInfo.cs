/*
 * Holds one snapshot of a machine's hardware, operating system, process and runtime details, with
 * each group stored as string-to-string maps so new keys need no new types.
 */
using System.Collections.Generic;

namespace Valvoto.Launcher.Reporter
{
    public class SystemMetricsInfo
    {
        public string message { get; set; }

        public string launcher_uuid { get; set; }

        public Dictionary<string, string> cpu { get; set; }
        /// <summary>
        /// A list of maps allows several entries, unlike cpu's single map.
        /// </summary>
        public List<Dictionary<string, string>> ram { get; set; }

        /// <summary>
        /// A single string, kept apart from the per-entry maps in disk.
        /// </summary>
        public string boot_disk {get; set; }
        public List<Dictionary<string, string>> disk { get; set; }
        public List<string> gpu { get; set; }

        public Dictionary<string, string> board { get; set; }
        public Dictionary<string, string> bios { get; set; }

        public string mac_addr { get; set; }

        public Dictionary<string, string> os { get; set; }

        public List<Dictionary<string, string>> game_processes { get; set; }

        public Dictionary<string, string> parent_process { get; set; }
        public Dictionary<string, string> dotnet_framework { get; set; }
        public List<Dictionary<string, string>> client_version { get; set; }
    }
}
