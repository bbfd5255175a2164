using System.Collections.Generic;
using System.Linq;
using Valvoto.Launcher.Config;
using Valvoto.Launcher.Localization;
using Valvoto.Launcher.Models.ReturnCDN;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Launcher.Tests
{
    public class ConfigAndLocalizationTests
    {
        [Fact]
        public void ConfigManager_GivesTheAskedTypeFromLoadedText()
        {
            ConfigManager.Set("Test.Count", "2");
            ConfigManager.Set("Test.Flag", "True");
            ConfigManager.Set("Test.List", "[\"Game_Process\",\"Launcher_Process\"]");
            ConfigManager.Set("Test.Menu", "[{\"ko\":{\"title\":\"홈페이지\",\"url\":\"http://127.0.0.1/ko\"},\"en\":{\"title\":\"Homepage\",\"url\":\"http://127.0.0.1/en\"}}]");

            Assert.Equal(2, ConfigManager.Get<int>("Test.Count"));
            Assert.True(ConfigManager.Get<bool>("Test.Flag"));
            Assert.True(ConfigManager.Get<bool?>("Test.Flag"));
            Assert.Equal(new List<string> { "Game_Process", "Launcher_Process" }, ConfigManager.Get<List<string>>("Test.List"));
            var menu = ConfigManager.Get<List<Dictionary<string, MenuLocalization>>>("Test.Menu");
            Assert.Equal("Homepage", menu.Single()["en"].title);
            Assert.Equal("http://127.0.0.1/ko", menu.Single()["ko"].url);
        }

        [Fact]
        public void ConfigManager_GivesTheDefaultForAMissingKeyOrTextOfAnotherType()
        {
            ConfigManager.Set("Test.Word", "many");

            Assert.Null(ConfigManager.Get<bool?>("Test.Missing"));
            Assert.Equal(7, ConfigManager.Get("Test.Missing", 7));
            Assert.Null(ConfigManager.Get<string>("Test.Missing"));
            Assert.Equal(3, ConfigManager.Get("Test.Word", 3));
        }

        [Fact]
        public void Localization_ListsTheShippedLanguagesAndSwitchesBetweenThem()
        {
            var manager = LocalizationManager.Instance;
            try
            {
                Assert.Equal(new[] { "EN", "KO" }, manager.ListResources().Select(r => r.Code).OrderBy(c => c));
                Assert.Equal("English", manager.ListResources().Single(r => r.Code == "EN").Name);

                manager.ChangeLanguage("EN");
                Assert.Equal("Exit", manager.GetMessage("TRAY_EXIT"));
                Assert.Equal("en", manager.GetMessage("@Localization.UI_MAINPAGE_TIP"));

                manager.ChangeLanguage("XX");
                Assert.Equal("Exit", manager.GetMessage("TRAY_EXIT"));

                manager.ChangeLanguage("KO");
                Assert.Equal("종료", LocalizationResource.GetLocalizedText("TRAY_EXIT"));
                Assert.Equal("Home", manager.GetResourcesDictionary("EN")["TRAY_HOME"]);
            }
            finally
            {
                manager.ChangeLanguage("KO");
            }
        }

        [Fact]
        public void Localization_EachLanguageHoldsEveryKeyTheLauncherLooksUp()
        {
            string[] keys =
            {
                "TRAY_HOME", "TRAY_EXIT", "Init_Handler_START_TASK", "ERS_DUPLICATE_LAUNCH", "@Localization.UI_MAINPAGE_TIP",
                "ERS_CONFIG_DOWNLOAD", "ERS_CONFIG_MISSING", "ERS_MID_REPORT", "ERS_CDN_CONFIG", "ERS_GAME_CONFIG",
                "ERS_GAME_START", "ERS_OS_VERSION",
            };

            foreach (var language in LocalizationManager.Instance.ListResources())
            {
                Assert.All(keys, key => Assert.False(string.IsNullOrWhiteSpace(language.Texts.GetValueOrDefault(key)), language.Code + " " + key));
            }
        }

        [Fact]
        public void GetLocalizedTextWithCode_CarriesTheCodes()
        {
            string text = LocalizationResource.GetLocalizedText("ERS_GAME_START");

            Assert.Equal(text + " [ERS_GAME_START-1]", LocalizationResource.GetLocalizedTextWithCode("ERS_GAME_START", "1"));
            Assert.Equal(text + " [ERS_GAME_START]", LocalizationResource.GetLocalizedTextWithCode("ERS_GAME_START"));
        }
    }
}
