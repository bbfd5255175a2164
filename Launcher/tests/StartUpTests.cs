using System.Collections.Generic;
using System.Threading.Tasks;
using Valvoto.Launcher.Config;
using Valvoto.Launcher.Embeded;
using Valvoto.Launcher.Initializer.Handler;
using Valvoto.Launcher.Models;
using Valvoto.Launcher.Policy;
using Valvoto.Launcher.Utilities.Net;
using Xunit;

namespace Launcher.Tests
{
    public class StartUpTests
    {
        private const string Ini = @"
; the launcher's external configuration
798865359=live
[Config]
Launcher.Name = Sample Launcher
Launcher.AppName=SampleGame
Report.Token=token
[Workspace]
Language.Default=ko
[LauncherConfiguration]
AllowedMultiClientCount=2
";

        private static ExternalConfigHandler Handler(string iniUrl)
        {
            return new ExternalConfigHandler("Hackshield_Updater.exe", "setting.ini", "Launcher", "Hackshield_Launcher", "LogSettings",
                                             "_CleanPatch.log", "http://127.0.0.1/Hackshield_Launcher.exe", iniUrl, "http://127.0.0.1/terms.html");
        }

        [Fact]
        public async Task CallExternalAndConfig_LoadsTheIni_CompletesThenReportsTheMid()
        {
            using var server = new TestServer();
            ConfigManager.Set("Lang", "EN");
            ConfigManager.Set("Config.Report.Url", server.Url + "/report");
            var handler = Handler(server.Add("/a2c4d6b8/Hackshield_Launcher.ini", Ini));
            var raised = new List<string>();
            ReturnMessage midFailure = null;
            handler.CallAndConfigCompleted += ok => raised.Add("completed " + ok);
            handler.CallAndMIDFailed += message => { raised.Add("mid failed"); midFailure = message; };
            handler.CallAndConfigFailed += message => raised.Add("config failed");
            handler.CallAndStartUpFailed += message => raised.Add("start-up failed");

            await handler.CallExternalAndConfig(new string[0]);

            Assert.Equal(new[] { "completed True", "mid failed" }, raised);
            Assert.Equal("ERS_MID_REPORT", midFailure.ErrorCode);
            Assert.Equal(2, ConfigManager.Get<int>("LauncherConfiguration.AllowedMultiClientCount"));
            Assert.Equal("live", ConfigManager.Get<string>("798865359"));
            Assert.Equal("Sample Launcher", ConfigManager.Get<string>("ConfigHandler_ConfigCompleted_COM_TITLENAME_LAUNCHER"));
            Assert.Equal("SampleGame", ConfigManager.Get<string>("ConfigHandler_ConfigCompleted_APPNAME"));
            Assert.Equal(@"Software\Valvoto\Hackshield_Launcher", ConfigManager.Get<string>("ProgramDataPath"));
            Assert.Equal("EN", ConfigManager.Get<string>("Workspace.Language.CountryClient"));
            Assert.Equal("http://127.0.0.1/Hackshield_Launcher.exe", ConfigManager.Get<string>("COM.URL.Launcher"));
        }

        [Fact]
        public async Task CallExternalAndConfig_WithoutAnAnswer_RaisesStartUpFailedAndChecksTheNetwork()
        {
            var handler = Handler(TestServer.Unreachable());
            ReturnMessage failure = null;
            bool completed = false;
            handler.CallAndStartUpFailed += message => failure = message;
            handler.CallAndConfigCompleted += _ => completed = true;

            await handler.CallExternalAndConfig(new string[0]);

            Assert.Equal("ERS_CONFIG_DOWNLOAD", failure.ErrorCode);
            Assert.False(completed);
            await NetworkHealthCheck.HealthCheckTask;
        }

        [Fact]
        public async Task CallExternalAndConfig_LackingARequiredKey_RaisesConfigFailedWithItsCode()
        {
            using var server = new TestServer();
            var handler = Handler(server.Add("/launcher.ini", Ini.Replace("Launcher.AppName=SampleGame", string.Empty)));
            ConfigManager.Set("Config.Launcher.AppName", string.Empty);
            ReturnMessage failure = null;
            bool completed = false;
            handler.CallAndConfigFailed += message => failure = message;
            handler.CallAndConfigCompleted += _ => completed = true;

            await handler.CallExternalAndConfig(new string[0]);

            Assert.Equal("ERS_CONFIG_MISSING", failure.ErrorCode);
            Assert.Equal("Config.Launcher.AppName", failure.ComplexCode);
            Assert.False(completed);
        }

        [Fact]
        public void CheckLaunchDuplicate_IsFalseWhileTheMutexIsHeld()
        {
            Assert.True(PolicyManager.CheckLaunchDuplicate());
            try
            {
                Assert.False(PolicyManager.CheckLaunchDuplicate());
            }
            finally
            {
                PolicyManager.ReleaseMutex();
            }

            Assert.True(PolicyManager.CheckLaunchDuplicate());
            PolicyManager.ReleaseMutex();
        }

        [Fact]
        public void FallBackUrlTable_HasTheLauncherAndADefault()
        {
            var table = EmbededManager.Instance.LoadEmbeddedResources(EnumEmbededType.FallBackURL, null, "http://127.0.0.1/unused");

            Assert.StartsWith("http://", table["Hackshield_Launcher"]);
            Assert.StartsWith("http://", table["default"]);
            Assert.NotEqual("http://127.0.0.1/unused", table["default"]);
        }
    }
}
