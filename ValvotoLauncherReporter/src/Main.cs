/*
 * Gathers hardware, operating system, network, process and runtime details on Windows and posts
 * them as JSON to a caller-supplied URL. The slow WMI queries for CPU, RAM, disks, GPU, board,
 * BIOS and OS run once into a static cache guarded by a lock. Each report then builds a fresh
 * SystemMetricsInfo on the thread pool, combining the cached values with per-call values such as
 * the registry-backed identifier, the MAC address and matching processes. ReportSysMetrics sends
 * the result with an x-api-key header, while ReportMID lifts selected fields to the top level and
 * sends them with a bearer token. Both methods catch every exception and return it as data instead
 * of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace Valvoto.Launcher.Reporter
{
    /// <summary>
    /// A static-only class, so every caller in the process shares one metrics cache and one cached
    /// native identifier.
    /// </summary>
    public class Main
    {

        #region DLL IMPORT METHODS

        /// <summary>
        /// A native export using the cdecl convention, whose ANSI C string result is marshaled into
        /// a managed string. If the DLL cannot be found or loaded, the first read of MID throws
        /// instead of returning.
        /// </summary>
        [DllImport("SysReporter.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.LPStr)]
        public static extern string GetMID();

        #endregion

        #region PRIVATE MEMBERS

        private static string _uuid = String.Empty;
        /// <summary>
        /// Set after all eight cache assignments have run, and read outside the lock as a fast-path
        /// check in LoadSystemMetricsIfNeeded.
        /// </summary>
        private static bool _metricsLoaded = false;
        private static readonly object _metricsLock = new object();

        // Static metrics cache
        private static SystemMetricsInfo _staticMetricsCache = new SystemMetricsInfo();

        /// <summary>
        /// _midLock serializes calls into the native GetMID. In _midInternal, an empty string means
        /// the value has not been fetched yet.
        /// </summary>
        private static readonly object _midLock = new object();
        private static string _midInternal = String.Empty;

        #endregion

        #region PUBLIC MEMBERS

        /// <summary>
        /// Fetched lazily on first read. If GetMID returns an empty string, nothing sticks, and the
        /// next read calls the native function again.
        /// </summary>
        public static string MID
        {
            get
            {
                if (_midInternal == String.Empty)
                {
                    lock (_midLock)
                    {
                        _midInternal = GetMID();
                    }
                }
                return _midInternal;
            }
        }
        /// <summary>
        /// Builds the report envelope, serializes it and posts it. On success the dictionary holds
        /// the keys mid and response, where response is "True" or "False" from bool.ToString(). On
        /// any exception, including a native load failure while reading MID, it holds only a
        /// message key.
        /// </summary>
        public static async Task<Dictionary<string, string>>
            ReportSysMetrics(string token, string url = "", string processName = "", string message = "", string launcherVersion = "", string clientVersionName = "", string clientVersionCode = "")
        {
            try
            {
                // Ensure metrics are loaded efficiently
                LoadSystemMetricsIfNeeded();

                // Must follow LoadSystemMetricsIfNeeded, because CollectSystemMetricsAsync copies
                // whatever the static cache currently holds rather than loading it itself.
                var metrics = await CollectSystemMetricsAsync(processName, message, clientVersionName, clientVersionCode);

                var report = new
                {
                    mid = MID,
                    timestamp = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"),
                    token = token,
                    launcher_version = launcherVersion,
                    metrics = metrics,
                };

                // Formatting.None gives a single-line body. The anonymous type's property names
                // become the JSON keys, so renaming a property changes the wire format.
                string systemMetricsJson = JsonConvert.SerializeObject(report, Formatting.None);
                // A false result covers both a non-success HTTP status and any exception during
                // sending, because the sender swallows its errors.
                bool success = await SendTokenizedJsonRequest(token, url, systemMetricsJson);

                return new Dictionary<string, string> { { "mid", report.mid }, { "response", success.ToString() } };
            }
            catch (Exception e)
            {
                return new Dictionary<string, string> { { "message", e.Message } };
            }
        }

        /// <summary>
        /// Collects the same metrics as ReportSysMetrics, but puts token into launcher_version as
        /// well as the bearer header. The result is "True", "False" or an exception message as a
        /// plain string, so callers must compare against the two literal values to tell outcomes
        /// from error text.
        /// </summary>
        public static async Task<string>
            ReportMID(string token, string url = "", string processName = "", string message = "", string clientVersionName = "", string clientVersionCode = "")
        {
            try
            {
                
                // Ensure metrics are loaded efficiently (will only collect if not already done)
                LoadSystemMetricsIfNeeded();

                var metrics = await CollectSystemMetricsAsync(processName, message, clientVersionName, clientVersionCode);

                // Top-level values are copied from the nested metrics, which are also sent whole.
                // board_uuid takes the "id" entry that GetBoardInfo fills from SerialNumber, and
                // bios_release_date takes the "UUID" entry that GetBiosInfo fills from
                // ReleaseDate. Only InstallDate is guarded with ContainsKey; the other os lookups
                // use the indexer, so a missing key throws KeyNotFoundException and control goes
                // to the catch.
                var structured = new
                {
                    mid = MID,
                    launcher_version = token,
                    launcher_uuid = metrics.launcher_uuid,
                    boot_disk = metrics.boot_disk,
                    board_uuid = metrics.board?["id"],
                    bios_release_date = metrics.bios?["UUID"],
                    os_install_date = metrics.os != null && metrics.os.ContainsKey("InstallDate") ? metrics.os["InstallDate"] : null,
                    os_lang = metrics.os?["OSLanguage"],
                    os_user = metrics.os?["UserName"],
                    os_locale = metrics.os?["Locale"],
                    metrics = metrics,
                };

                string systemMetricsJson = JsonConvert.SerializeObject(structured, Formatting.None);
                bool success = await SendBearerTokenizedJsonRequest(token, url, systemMetricsJson);

                return success.ToString();
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        #endregion

        #region PRIVATE METHODS

        /// <summary>
        /// Loads only metrics that require new system info calls, reusing cached static metrics.
        /// </summary>
        private static void LoadSystemMetricsIfNeeded()
        {
            // Fast path without locking. The flag is checked again inside the lock, so only one
            // thread runs the queries; threads that were waiting then skip the work.
            if (_metricsLoaded) return;

            lock (_metricsLock)
            {
                try
                {
                    // Each getter catches its own errors and returns null or an empty string, so
                    // this block normally completes. The flag is then set even when some fields
                    // hold null, and those nulls stay cached for the life of the process.
                    if (!_metricsLoaded)
                    {
                        // Reuse cached static metrics and only collect dynamic/necessary ones
                        _staticMetricsCache.cpu = GetCpuInfo();
                        _staticMetricsCache.ram = GetRamInfo();
                        _staticMetricsCache.boot_disk = GetBootDisk();
                        _staticMetricsCache.disk = GetDiskInfo();
                        _staticMetricsCache.gpu = GetGpuInfo();
                        _staticMetricsCache.board = GetBoardInfo();
                        _staticMetricsCache.bios = GetBiosInfo();
                        _staticMetricsCache.os = GetOsInfo();
                    }
                    _metricsLoaded = true;
                }
                catch (Exception)
                {
                    // Reached only when an exception escapes the getters; it lets the next report
                    // retry the whole load.
                    _metricsLoaded = false;
                }
            }
        }


        /// <summary>
        /// Asynchronously collects subset of static system metrics (CPU, RAM, Disks, GPU, OS, etc.) and builds a SystemMetricsInfo.
        /// </summary>
        /// <returns>Task that completes with collected metrics (or empty strings if unknown).</returns>
        private static async Task<SystemMetricsInfo> CollectSystemMetricsAsync(string processName, string message, string clientVersionName, string clientVersionCode)
        {
            // Offload blocking WMI/registry collection to the thread pool so the UI thread stays responsive
            return await Task.Run(() =>
            {
                // The cached fields are assigned by reference, so every report shares the same
                // dictionary and list instances, and mutating one would change later reports.
                // message, the registry identifier, the MAC address, process data, .NET info and
                // client_version are recomputed on each call.
                return new SystemMetricsInfo
                {
                    message = message,
                    launcher_uuid = GetOrCreateIDFromRegistry(),
                    cpu = _staticMetricsCache.cpu,
                    ram = _staticMetricsCache.ram,
                    boot_disk = _staticMetricsCache.boot_disk,
                    disk = _staticMetricsCache.disk,
                    gpu = _staticMetricsCache.gpu,
                    board = _staticMetricsCache.board,
                    bios = _staticMetricsCache.bios,
                    mac_addr = GetMacAddress(),
                    os = _staticMetricsCache.os,
                    game_processes = GetGameProcessInfo(processName),
                    parent_process = GetLauncherProcess(),
                    dotnet_framework = GetDotNetInfo(),
                    client_version =  ProcMetricsInfo(clientVersionName, clientVersionCode)
                };
            });
        }


        /// <summary>
        /// Returns null only when both arguments are null or empty, leaving client_version null.
        /// Otherwise it returns a one-element list that keeps either value even if empty. The
        /// caller passes clientVersionName as steam_appid and clientVersionCode as launcher_appId.
        /// </summary>
        private static List<Dictionary<string, string>> ProcMetricsInfo(string steam_appid, string launcher_appId)
        {
            if (string.IsNullOrEmpty(steam_appid) && string.IsNullOrEmpty(launcher_appId))
                return null;

            return new List<Dictionary<string, string>>
            {
                new Dictionary<string, string>
                {
                    { "steam_appid", steam_appid },
                    { "launcher_appid", launcher_appId}
                }
            };
        }

        /// <summary>
        /// Posts to url exactly as given, with a new HttpClient created and disposed per call.
        /// EnsureSuccessStatusCode throws on a non-2xx status, and the catch turns that into false.
        /// An empty or relative url also ends in false, because sending fails without a base
        /// address.
        /// </summary>
        private static async Task<bool> SendTokenizedJsonRequest(string apiKey, string url, string jsonString)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var request = new HttpRequestMessage(HttpMethod.Post, url);
                    var content = new StringContent(jsonString, Encoding.UTF8, "application/json");

                    request.Headers.Add("x-api-key", apiKey);
                    request.Content = content;

                    var response = await client.SendAsync(request);
                    response.EnsureSuccessStatusCode();

                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Differs from SendTokenizedJsonRequest in three ways: an Authorization: Bearer header, a
        /// fixed path suffix, and writing the exception message to the console before returning
        /// false.
        /// </summary>
        private static async Task<bool> SendBearerTokenizedJsonRequest(string token, string url, string jsonString)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    // The suffix is joined by plain concatenation with no separator handling, so a
                    // url ending in "/" produces "//requests".
                    var request = new HttpRequestMessage(HttpMethod.Post, url + "/requests");
                    var content = new StringContent(jsonString, Encoding.UTF8, "application/json");

                    request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                    request.Content = content;

                    var response = await client.SendAsync(request);
                    response.EnsureSuccessStatusCode();

                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Hashes the UTF-8 bytes and renders the 32-byte digest as 64 uppercase hex characters,
        /// two per byte via "X2"; for example, byte 0x0A becomes "0A". A null input makes GetBytes
        /// throw, which yields an empty string.
        /// </summary>
        private static string CreateSHA256(string input)
        {
            try
            {
                using (var sha256 = SHA256.Create())
                {
                    byte[] inputBytes = Encoding.UTF8.GetBytes(input);
                    byte[] hashBytes = sha256.ComputeHash(inputBytes);

                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < hashBytes.Length; i++)
                    {
                        sb.Append(hashBytes[i].ToString("X2"));
                    }
                    return sb.ToString();
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Uses only the first Win32_Processor row, with Caption stored as "id" alongside Name, so
        /// any further processors are ignored. Returns null when the query yields no rows or fails.
        /// </summary>
        private static Dictionary<string, string> GetCpuInfo()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Processor"))
                {
                    foreach (var obj in searcher.Get())
                    {
                        var id = obj["Caption"]?.ToString()?.Trim();
                        var name = obj["Name"]?.ToString()?.Trim();

                        return new Dictionary<string, string>
                        {
                            { "id", id },
                            { "Name", name }
                        };
                    }
                }

                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Produces one dictionary per installed memory module. A single module with a missing
        /// SMBIOSMemoryType or Capacity throws, and the whole method then returns null rather than
        /// a partial list.
        /// </summary>
        private static List<Dictionary<string, string>> GetRamInfo()
        {
            try
            {
                var result = new List<Dictionary<string, string>>();

                using (var ramQuery = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMemory"))
                foreach (ManagementObject memory in ramQuery.Get())
                {
                    var ramType = DecodeRamType(memory["SMBIOSMemoryType"].ToString());
                    // An unboxing cast, so a null Capacity throws NullReferenceException.
                    ulong capacity = (ulong)memory["Capacity"];
                    // Integer division truncates: 8589934592 bytes gives "8 GB", and any module
                    // under 1 GiB gives "0 GB".
                    string sizeInGB = string.Format("{0} GB", (capacity / 1024 / 1024 / 1024));   
                    // The type entry joins the decoded name and the raw code with "#", so code 26
                    // becomes "DDR4#26". Speed is trimmed only when present.
                    result.Add(
                        new Dictionary<string, string>
                        {
                            {"type", ramType + "#" + memory["SMBIOSMemoryType"]?.ToString() },
                            {"size", sizeInGB },
                            {"Speed", memory["Speed"]?.ToString().Trim() }
                        }
                    );
                }
                return result;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Matches codes by exact string text, so "26" matches but " 26" does not. A null rawValue
        /// reaches the default case and yields "UNKNOWN ()".
        /// </summary>
        private static string DecodeRamType(string rawValue)
        {
            try
            {
                switch (rawValue)
                {
                    case "20":
                        return "DDR";
                    case "21":
                        return "DDR2";
                    case "24":
                        return "DDR3";
                    case "26":
                        return "DDR4";
                    // Anything not listed falls through to the UNKNOWN text, which embeds the raw
                    // value.
                    case "28":
                        return "LPDDR2";
                    case "34":
                        return "DDR5";
                    case "29":
                        return "LPDDR3";
                    default:
                        return "UNKNOWN ("+ rawValue + ")";
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Uses only the first Win32_BIOS row. The ReleaseDate text is upper-cased and stored
        /// unconverted under the key "UUID".
        /// </summary>
        private static Dictionary<string, string> GetBiosInfo()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_BIOS"))
                {
                    foreach (ManagementBaseObject biosObj in searcher.Get())
                    {
                        var biosDate = biosObj["ReleaseDate"]?.ToString()?.ToUpper();
                        return new Dictionary<string, string>
                        {
                            { "UUID", biosDate }
                        };
                    }
                }

                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }


        /// <summary>
        /// Walks from each physical drive to its partitions and then to their logical disks through
        /// WMI associations, emitting one entry per logical disk. A drive with no logical disk
        /// contributes nothing, and a drive with two volumes contributes two entries sharing its
        /// serial. The drive Caption goes under VolumeSerialNumber and the drive SerialNumber under
        /// id.
        /// </summary>
        private static List<Dictionary<string, string>> GetDiskInfo()
        {
            try
            {
                var result = new List<Dictionary<string, string>>();

                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive"))
                    foreach (ManagementObject drive in searcher.Get())
                    {
                        var caption = drive["Caption"]?.ToString();
                        var serialNumber = drive["SerialNumber"]?.ToString()?.Trim();

                        foreach (ManagementObject partition in drive.GetRelated("Win32_DiskPartition"))
                        {
                            foreach (ManagementObject logical in partition.GetRelated("Win32_LogicalDisk"))
                            {
                                var deviceId = logical["DeviceID"]?.ToString();
                                // A null Size or FreeSpace is replaced by a boxed 0UL before
                                // unboxing, so it reports "0 GB" instead of throwing.
                                ulong size = (ulong)(logical["Size"] ?? 0UL);
                                ulong free = (ulong)(logical["FreeSpace"] ?? 0UL);

                                // Floating-point division rounded to one decimal: 500105216000
                                // bytes gives 465.76, shown as "465.8 GB". string.Format uses the
                                // current culture, so some locales show a comma as the decimal
                                // separator.
                                string total = string.Format("{0} GB", Math.Round(size / 1024.0 / 1024 / 1024, 1));
                                string freeSpace = string.Format("{0} GB", Math.Round(free / 1024.0 / 1024 / 1024, 1));

                                result.Add(new Dictionary<string, string>
                                {
                                    { "VolumeSerialNumber", caption },
                                    { "id", serialNumber },
                                    { "DeviceID", deviceId },
                                    { "Freespace", freeSpace },
                                    { "Size", total }
                                });
                            }
                        }
                    }

                return result;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns one Caption per video controller, where entries may be null. The list is empty
        /// when there are no controllers and null when the query fails.
        /// </summary>
        private static List<string> GetGpuInfo()
        {
            try
            {
                var result = new List<string>();

                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_VideoController"))
                    foreach (ManagementObject gpu in searcher.Get())
                        result.Add(gpu["Caption"]?.ToString());

                return result;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Uses only the first Win32_BaseBoard row, storing Product under "UUID" and SerialNumber
        /// under "id". Returns null when there is no row or the query fails.
        /// </summary>
        private static Dictionary<string, string> GetBoardInfo()
        {
            try
            {   
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_BaseBoard"))
                    foreach (ManagementObject board in searcher.Get())
                        return new Dictionary<string, string>
                        {
                            {"UUID", board["Product"]?.ToString() },
                            {"id", board["SerialNumber"]?.ToString() }
                        };

                        return null;
            }
            catch (Exception)
            {
                return null;
            }
        }
        // Not cached, requires requery to network adapters each time
        private static string GetMacAddress()
        {
            // Takes the first interface that is up and not loopback, in the order the OS lists
            // them, and joins its address bytes as uppercase hex pairs with hyphens; bytes 0x00
            // and 0x1A become "00-1A". It returns null when no interface qualifies. With no
            // try/catch here, an exception propagates through Task.Run to the public method's
            // catch.
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic => nic.OperationalStatus == OperationalStatus.Up &&
                              nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(nic => string.Join("-", nic.GetPhysicalAddress().GetAddressBytes()
                                       .Select(b => b.ToString("X2"))))
                .FirstOrDefault();
        }


        /// <summary>
        /// Reads the first Win32_OperatingSystem row, storing its Version property under the key
        /// "WindowsDirectory". The break after one row keeps Add from throwing on a duplicate key.
        /// </summary>
        private static Dictionary<string, string> GetOsInfo()
        {
            try
            {
                var result = new Dictionary<string, string>();
                using (var os = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
                    foreach (ManagementObject obj in os.Get())
                    {
                        result.Add("OSLanguage", obj["OSLanguage"]?.ToString());
                        result.Add("WindowsDirectory", obj["Version"]?.ToString());

                        // When InstallDate is null, the key is left out entirely, which is why
                        // ReportMID checks ContainsKey before reading it.
                        if (obj["InstallDate"] == null)
                            break;

                        // Converts the WMI datetime text to a local DateTime, then to UTC, using
                        // the same format as the report timestamp.
                        var installDate = ManagementDateTimeConverter.ToDateTime(obj["InstallDate"].ToString());
                        result.Add("InstallDate", installDate.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss"));
                        break;
                    }

                using (var os = new ManagementObjectSearcher("SELECT UserName FROM Win32_ComputerSystem"))
                    foreach (ManagementObject obj in os.Get())
                    {
                        // Takes UserName from the first Win32_ComputerSystem row; the value itself
                        // may be null.
                        result.Add("UserName", obj["UserName"]?.ToString());
                        break;
                    }

                // Both culture values come from the culture of the thread-pool thread that runs
                // the collection.
                result.Add("Locale", System.Globalization.CultureInfo.CurrentCulture.Name);
                result.Add("DisplayName", System.Globalization.CultureInfo.CurrentCulture.DisplayName);
                return result;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Takes the first Win32_DiskDrive in WMI's enumeration order, follows its first partition
        /// to the first logical disk, and returns that volume's trimmed serial number. Returns "NO
        /// BOOT DISK" when there are no drives, and an empty string when a later step finds nothing
        /// or anything throws.
        /// </summary>
        private static string GetBootDisk()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive"))
                {
                    var diskDrive = searcher.Get().Cast<ManagementObject>().FirstOrDefault();

                    if (diskDrive == null)
                        return "NO BOOT DISK";

                    var deviceId = diskDrive["DeviceID"].ToString();

                    if (string.IsNullOrEmpty(deviceId))
                        return string.Empty;

                    // ASSOCIATORS OF with AssocClass limits the result to partitions linked to
                    // this drive through the drive-to-partition association.
                    using (var partitionQuery =
                        new ManagementObjectSearcher(
                            "ASSOCIATORS OF {Win32_DiskDrive.DeviceID='" + deviceId + "'} " +
                            "WHERE AssocClass = Win32_DiskDriveToDiskPartition"))
                    {
                        var partition = partitionQuery.Get().Cast<ManagementObject>().FirstOrDefault();

                        if (partition == null)
                            return string.Empty;

                        // Double braces in the format string produce literal braces, since
                        // string.Format treats single braces as placeholders.
                        using (var logicalDiskQuery =
                            new ManagementObjectSearcher(string.Format(
                                "ASSOCIATORS OF {{Win32_DiskPartition.DeviceID='{0}'}} " +
                                "WHERE AssocClass = Win32_LogicalDiskToPartition",
                                partition["DeviceID"])))
                        {
                            var logicalDisk = logicalDiskQuery.Get().Cast<ManagementObject>().FirstOrDefault();

                            if (logicalDisk == null)
                                return string.Empty;

                            var volumeSerialNumber = (logicalDisk["SerialNumber"]?.ToString() ?? string.Empty).Trim();
                            return volumeSerialNumber;
                        }
                    }
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }



        /// <summary>
        /// appId is matched as a process name by GetProcessesByName, which expects no extension. A
        /// null or empty appId gives null rather than an empty list, and no match gives an empty
        /// list.
        /// </summary>
        private static List<Dictionary<string, string>> GetGameProcessInfo(string appId)
        {
            try
            {
                if (string.IsNullOrEmpty(appId))
                    return null;
                
                string executablePath;

                var result = new List<Dictionary<string, string>>();

                foreach (var process in System.Diagnostics.Process.GetProcessesByName(appId))
                {
                    // Each field defaults to "-" and is read in its own try, so a process that
                    // denies access or exits partway still yields an entry with partial data.
                    string mainWindowTitle = "-";
                    string pid = "-";
                    executablePath = "-";
                    string startTime = "-";

                    try
                    {
                        try
                        {
                            mainWindowTitle = process.MainWindowTitle;
                        }
                        catch (Exception)
                        {
                        }

                        try
                        {
                            pid = process.Id.ToString();
                        }
                        catch (Exception)
                        {
                        }

                        try
                        {
                            startTime = process.StartTime.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        catch (Exception)
                        {
                        }

                        // MainModule throws Win32Exception when the process cannot be inspected
                        // and InvalidOperationException once it has exited. Those cases become
                        // readable markers in executable_path.
                        try
                        {
                            executablePath = process.MainModule?.FileName ?? "-";
                        }
                        catch (System.ComponentModel.Win32Exception)
                        {
                            executablePath = "[Access Denied]";
                        }
                        catch (InvalidOperationException)
                        {
                            executablePath = "[Process Exited]";
                        }
                        catch (Exception)
                        {
                            executablePath = "-";
                        }

                        result.Add(new Dictionary<string, string>
                        {
                            { "appid", appId },
                            { "title", mainWindowTitle },
                            { "pid", pid },
                            { "executable_path", executablePath },
                            { "start_time", startTime }
                        });
                    }  
                    catch (Exception ex)
                    {
                        result.Add(new Dictionary<string, string>
                        {
                            { "message", ex.Message }
                        });
                    }  
                    finally
                    {
                        process.Dispose();
                    }
                }

                return result;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Describes the current process with the same keys as a game-process entry, but without
        /// per-field guards. Any failing property, such as MainModule, replaces the whole result
        /// with a single message entry.
        /// </summary>
        private static Dictionary<string, string> GetLauncherProcess()
        {
            try
            {
                System.Diagnostics.Process currentProcess = System.Diagnostics.Process.GetCurrentProcess();

                if (currentProcess == null)
                    return null;

                var result = new Dictionary<string, string>
                {
                    { "appid", currentProcess.ProcessName },
                    { "title", currentProcess.MainWindowTitle },
                    { "pid", currentProcess.Id.ToString() },
                    { "executable_path", currentProcess.MainModule?.FileName ?? "-" },
                    { "start_time", currentProcess.StartTime.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss") },
                };

                return result;
            }
            catch (Exception ex)
            {
                return new Dictionary<string, string>
                {
                    { "message", ex.Message }
                };
            }
        }

        /// <summary>
        /// Reads two locations under HKEY_LOCAL_MACHINE and returns an empty dictionary when
        /// neither exists. No try/catch is used here, so a registry access error propagates to the
        /// caller.
        /// </summary>
        private static Dictionary<string, string> GetDotNetInfo()
        {
            var result = new Dictionary<string, string>();

            // Method 1: Check for .NET Framework (4.5+)
            using (var ndpKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
            {
                if (ndpKey != null)
                {
                    // Get the release value
                    object release = ndpKey.GetValue("Release");
                    if (release != null)
                    {
                        // Release is a DWORD, which the registry API returns boxed as int, so the
                        // unboxing cast matches; a value of any other type would throw
                        // InvalidCastException.
                        string version = GetDotNetVersionFromRelease((int)release);
                        if (!string.IsNullOrEmpty(version))
                        {
                            result["DotNetFramework"] = version;
                        }
                    }

                    // Also get the version string directly
                    object version2 = ndpKey.GetValue("Version");
                    // Falls back to the raw Version string only when Release is missing or below
                    // every known threshold.
                    if (version2 != null && !result.ContainsKey("DotNetFramework"))
                    {
                        result["DotNetFramework"] = version2.ToString();
                    }
                }
            }

            // Method 2: Check for .NET Core
            using (var dotnetKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\dotnet\Setup\InstalledVersions\x64\sharedfx\Microsoft.NETCore.App"))
            {
                if (dotnetKey != null)
                {
                    var key = dotnetKey.GetValue("Version");
                    if (key != null && !result.ContainsKey("DotNetCore"))
                    {
                        result["DotNetCore"] = key.ToString();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Thresholds are checked from highest to lowest, so the first match is the newest version
        /// whose minimum the key reaches; for example, 530000 fails the first test, passes the
        /// second and yields "4.8". Any key below 378389 yields null.
        /// </summary>
        private static string GetDotNetVersionFromRelease(int releaseKey)
        {
            if (releaseKey >= 533320)
                return "4.8.1";
            if (releaseKey >= 528040)
                return "4.8";
            if (releaseKey >= 461808)
                return "4.7.2";
            if (releaseKey >= 461308)
                return "4.7.1";
            if (releaseKey >= 460798)
                return "4.7";
            if (releaseKey >= 394802)
                return "4.6.2";
            if (releaseKey >= 394254)
                return "4.6.1";
            if (releaseKey >= 393295)
                return "4.6";
            if (releaseKey >= 379893)
                return "4.5.2";
            if (releaseKey >= 378675)
                return "4.5.1";
            if (releaseKey >= 378389)
                return "4.5";
            return null;
        }

        /// <summary>
        /// Opens a per-user key for writing, creating it if absent, and keeps one identifier there
        /// across runs. The key is disposed in finally on every path. Any registry error prints to
        /// the console and returns null, so launcher_uuid can be null in a report.
        /// </summary>
        private static string GetOrCreateIDFromRegistry()
        {
            string regPath = @"Software\Valvoto\GallaZo\launcher";
            string UUIDKey = "UUID";
            string uuidValue = null;
            RegistryKey regKey = null;

            try
            {
                regKey = Registry.CurrentUser.OpenSubKey(regPath, writable: true);
                if (regKey == null)
                    regKey = Registry.CurrentUser.CreateSubKey(regPath);

                object existing = regKey.GetValue(UUIDKey);
                if (existing != null)
                {
                    string str = existing.ToString();
                    Guid parsed;
                    // An existing value is kept exactly as stored, including braces or case, as
                    // long as Guid.TryParse accepts it. A missing or malformed value is replaced
                    // with a new GUID in the default hyphenated lowercase form.
                    if (Guid.TryParse(str, out parsed))
                        uuidValue = str;
                }

                if (string.IsNullOrEmpty(uuidValue))
                {
                    Guid newGuid = Guid.NewGuid();
                    string newUuid = newGuid.ToString();
                    regKey.SetValue(UUIDKey, newUuid);
                    uuidValue = newUuid;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Registry UUID Error: " + ex.Message);
                return null;
            }
            finally
            {
                if (regKey != null)
                    regKey.Dispose();
            }

            return uuidValue;
        }
        #endregion

    }
}
