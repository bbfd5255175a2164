using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Valvoto.Launcher.Config;
using Valvoto.Launcher.Game.Handler;
using Valvoto.Launcher.Initializer.Handler;
using Valvoto.Launcher.Models;
using Valvoto.Launcher.Models.ReturnCDN;
using Valvoto.Launcher.Policy;
using Valvoto.Launcher.Starter;
using Valvoto.Launcher.Updater;
using Xunit;

namespace Launcher.Tests
{
    public class GameStartTests
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);

        [Fact]
        public async Task CallCDNAndConfig_LoadsTheTrayMenuAndTheLauncherVersion()
        {
            using var server = new TestServer();
            ConfigManager.Set("Config.CDN.Url", server.Add("/cdn/config.json",
                "{\"Menu\":[{\"ko\":{\"title\":\"공식 카페\",\"url\":\"http://127.0.0.1/cafe\"}}],\"LauncherVersion\":\"1.2.0.0\"}"));
            var handler = new LauncherConfigHandler();
            ReturnMessage result = null;
            handler.CallCDNAndConfigCompleted += message => result = message;

            await handler.CallCDNAndConfig();

            Assert.True(result.Result);
            Assert.Equal("공식 카페", ConfigManager.Get<List<Dictionary<string, MenuLocalization>>>("Config.CDN.Menu")[0]["ko"].title);
            Assert.Equal("1.2.0.0", ConfigManager.Get<string>("Config.CDN.LauncherVersion"));
        }

        [Fact]
        public async Task CallCDNAndConfig_WhenTheCdnFails_GivesResultFalseWithACode()
        {
            using var server = new TestServer();
            ConfigManager.Set("Config.CDN.Url", server.Url + "/cdn/missing.json");
            var handler = new LauncherConfigHandler();
            ReturnMessage result = null;
            handler.CallCDNAndConfigCompleted += message => result = message;

            await handler.CallCDNAndConfig();

            Assert.False(result.Result);
            Assert.Equal("ERS_CDN_CONFIG", result.ErrorCode);
        }

        [Fact]
        public async Task CheckLauncherUpdate_IsTrueWhenTheRunningLauncherIsCurrent()
        {
            using var server = new TestServer();
            ConfigManager.Set("Config.CDN.LauncherVersion", typeof(UpdateManager).Assembly.GetName().Version.ToString());
            ConfigManager.Set("COM.URL.Launcher", server.Add("/Hackshield_Launcher.exe", "new launcher"));
            ConfigManager.Set("COM.FileName.PatchDirectory", Path.Combine(Path.GetTempPath(), "update" + Guid.NewGuid().ToString("N")));

            Assert.True(await UpdateManager.Instance.CheckLauncherUpdate(null, false));
            Assert.Empty(server.Requests);
        }

        [Fact]
        public async Task CheckLauncherUpdate_WhenTheCdnNamesANewerOne_DownloadsItStartsTheUpdaterAndIsFalse()
        {
            using var server = new TestServer();
            string folder = Path.Combine(Path.GetTempPath(), "update" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string updater = Path.Combine(folder, "updater.sh");
            File.WriteAllText(updater, "#!/bin/sh\necho \"$@\" > \"$0.args.tmp\" && mv \"$0.args.tmp\" \"$0.args\"\n");
            File.SetUnixFileMode(updater, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            ConfigManager.Set("Config.CDN.LauncherVersion", "99.0.0.0");
            ConfigManager.Set("COM.URL.Launcher", server.Add("/Hackshield_Launcher.exe", "new launcher"));
            ConfigManager.Set("COM.FileName.PatchDirectory", Path.Combine(folder, "Launcher"));
            ConfigManager.Set("COM.FileName.Updater", updater);

            Assert.False(await UpdateManager.Instance.CheckLauncherUpdate(null, true));

            string downloaded = Path.Combine(folder, "Launcher", "Hackshield_Launcher.exe");
            Assert.Equal("new launcher", File.ReadAllText(downloaded));
            var started = DateTime.UtcNow;
            while (!File.Exists(updater + ".args") && DateTime.UtcNow - started < Timeout)
            {
                await Task.Delay(50);
            }
            Assert.StartsWith("/m_pid" + Environment.ProcessId + " " + downloaded, File.ReadAllText(updater + ".args"));
        }

        [Fact]
        public async Task CallWeplatAndConfig_LoadsTheClientsConfigAndCompletesWithItsIndex()
        {
            using var server = new TestServer();
            ConfigManager.Set("Config.Weplat.Url", server.Add("/platform/game.json", "{\"Executable\":\"client\",\"Arguments\":\"-slot 2\"}"));
            var handler = new GameConfigHandler();
            int completedIndex = -1;
            handler.CallAndConfigCompleted += async (ok, index) =>
            {
                await Task.Yield();
                completedIndex = ok ? index : -2;
            };

            await handler.CallWeplatAndConfig("StartUp.pgf", 1);

            Assert.Equal(1, completedIndex);
            Assert.Equal("-slot 2", ConfigManager.Get<string>("GameConfig.Arguments"));
            Assert.Contains("/platform/game.json?client=1&file=StartUp.pgf", server.Requests);
        }

        [Fact]
        public async Task CallWeplatAndConfig_WhenThePlatformFails_RaisesFailedWithACode()
        {
            using var server = new TestServer();
            ConfigManager.Set("Config.Weplat.Url", server.Url + "/platform/missing.json");
            var handler = new GameConfigHandler();
            ReturnMessage failure = null;
            bool completed = false;
            handler.CallAndConfigFailed += message => failure = message;
            handler.CallAndConfigCompleted += (_, _) => Task.FromResult(completed = true);

            await handler.CallWeplatAndConfig(0);

            Assert.Equal("ERS_GAME_CONFIG", failure.ErrorCode);
            Assert.Equal("0", failure.ComplexCode);
            Assert.False(completed);
        }

        [Fact]
        public async Task LaunchGameAsync_StartsTheClient_OccupiesItsSlot_AndReportsItsExit()
        {
            using var client = new GameClient();
            ConfigManager.Set("GameConfig.Directory", client.Directory);
            ConfigManager.Set("GameConfig.Executable", client.Name);
            ConfigManager.Set("GameConfig.Arguments", "2");
            var gameStart = new GameStart();
            var exited = new TaskCompletionSource<int>();
            ReturnMessage completed = null;
            gameStart.ProcessCompleted += message => completed = message;
            gameStart.ProcessExited += index => exited.TrySetResult(index);

            await gameStart.LaunchGameAsync(1);

            Assert.True(completed.Result);
            Assert.Equal(new List<int> { 2 }, PolicyManager.GetOccupiedSlots(client.Name));
            Assert.Equal(1, await exited.Task.WaitAsync(Timeout));
            Assert.Empty(PolicyManager.GetOccupiedSlots(client.Name));
        }

        [Fact]
        public async Task LaunchGameAsync_WhenTheClientCannotStart_RaisesCompletedFalseWithTheIndex()
        {
            ConfigManager.Set("GameConfig.Directory", Path.GetTempPath());
            ConfigManager.Set("GameConfig.Executable", "no-such-client-" + Guid.NewGuid().ToString("N"));
            var gameStart = new GameStart();
            ReturnMessage completed = null;
            gameStart.ProcessCompleted += message => completed = message;

            await gameStart.LaunchGameAsync(1);

            Assert.False(completed.Result);
            Assert.Equal("ERS_GAME_START", completed.ErrorCode);
            Assert.Equal("1", completed.ComplexCode);
        }

        [Fact]
        public async Task CheckMultiClientPolicy_EndsTheNewestClientsBeyondTheAllowedCount()
        {
            using var client = new GameClient();
            var clients = new List<Process>();
            for (int i = 0; i < 3; i++)
            {
                clients.Add(Process.Start(Path.Combine(client.Directory, client.Name), "30"));
                await Task.Delay(200);
            }

            PolicyManager.CheckMultiClientPolicy(client.Name, 1);

            Assert.True(clients[1].WaitForExit(Timeout) && clients[2].WaitForExit(Timeout));
            Assert.False(clients[0].HasExited);
        }

        [Fact]
        public async Task CheckGameUpdate_PutsThePatchInTheGameFolderAndRecordsTheVersion()
        {
            using var server = new TestServer();
            string gameFolder = Path.Combine(Path.GetTempPath(), "game" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(gameFolder);
            using (var zip = new MemoryStream())
            {
                using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
                using (var writer = new StreamWriter(archive.CreateEntry("data/patched.txt").Open()))
                    writer.Write("patched");
                server.Files["/game/patch.zip"] = zip.ToArray();
            }
            ConfigManager.Set("GameConfig.Directory", gameFolder);
            ConfigManager.Set("GameConfig.Version", "2");
            ConfigManager.Set("GameConfig.PatchUrl", server.Url + "/game/patch.zip");

            await UpdateManager.Instance.CheckGameUpdate();
            await UpdateManager.Instance.CheckGameUpdate();

            Assert.Equal("patched", File.ReadAllText(Path.Combine(gameFolder, "data", "patched.txt")));
            Assert.Equal("2", File.ReadAllText(Path.Combine(gameFolder, "version.txt")));
            Assert.Single(server.Requests);
        }
    }
}
