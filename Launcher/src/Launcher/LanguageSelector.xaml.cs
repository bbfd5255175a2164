/*
 * Builds a settings panel that lists the available languages and login services and saves each
 * choice to both the registry and ConfigManager. The constructor runs the language setup first,
 * then the login service setup, and only then marks the instance initialized, so language Checked
 * events raised during setup are ignored. A language change swaps the shared LocalizedResource
 * dictionary on the MainModels data context and then raises LanguageButtonClick. The registry
 * location for every write is itself read from ConfigManager under the key
 * StringTable.hp(798860064).
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Valvoto.Launcher.Config;
using Valvoto.Launcher.Localization;

namespace Launcher
{
    public sealed partial class LanguageSelector
    {
        /// <summary>
        /// Set last in the constructor; until then LangButton_Checked does nothing.
        /// </summary>
        private bool _isInitialized;
        private static LanguageSelector _instance;

        public LanguageSelector()
        {
            InitializeComponent();

            DataContext = AppState.GetInstance().MainModels;
            SetLangResource();
            SetLoginServiceConfiguration();
            _isInitialized = true;
        }

        private static readonly object _lock = new object();

        /// <summary>
        /// Creates the shared instance lazily under _lock, so concurrent first calls build only one
        /// control.
        /// </summary>
        public static LanguageSelector GetInstance()
        {
            lock (_lock)
            {
                return _instance ??= new LanguageSelector();
            }
        }

        #region 设置语言资源
        private void SetLangResource()
        {
            // Reads the saved language code from the same key that LangButton_Checked writes, and
            // loads its dictionary before any button is shown.
            var curLang = ConfigManager.Get<string>(StringTable.hp(798861384), null);
            AppState.GetInstance().MainModels.LocalizedResource = LocalizationManager.Instance.GetResourcesDictionary(curLang);
            foreach (var item in LocalizationManager.Instance.ListResources())
            {
                // Name is the code without hyphens because a WPF element name must be a valid
                // identifier, so "en-US" becomes "enUS"; Content keeps the code itself, which
                // LangButton_Checked reads back.
                var langButton = new RadioButton
                {
                    Name = item.Code.Replace(@"-", string.Empty),
                    Style = (Style)this.FindResource("Lang"),
                    Content = item.Code,
                };
                // Only the button whose code equals the saved one starts checked; with no saved
                // value, none is checked.
                if (curLang == langButton.Content.ToString())
                {
                    langButton.IsChecked = true;
                }
                // The langTxt text block exists only after the template is applied, so the display
                // name is filled in on Loaded.
                langButton.Loaded += (sender, args) =>
                {
                    if (langButton.Template.FindName("langTxt", langButton) is TextBlock langTxt)
                    {
                        langTxt.Text = item.Name;
                    }
                };
                // Attached after IsChecked is set, so the preselected button raises no Checked
                // event into this handler.
                langButton.Checked += LangButton_Checked;
                languageWrapPanel.Children.Add(langButton);
            }
        }
        #endregion

        #region 登录服务更改
        private void SetLoginServiceConfiguration()
        {
            var loginServiceName = ConfigManager.Get<List<string>>(StringTable.hp(798858009),
                null);
            var curLoginServiceName = ConfigManager.Get<string>(StringTable.hp(798858023),
                null);
            // True only when the saved service name appears in the configured list; below, it
            // decides whether the first entry is checked by default.
            var curService = loginServiceName != null && loginServiceName.Contains(curLoginServiceName);
            var isCloseLoginService = ConfigManager.Get(StringTable.hp(798858038), false);
            // This flag alone shows or hides the auto-login row, and it keeps the options area
            // visible in the empty and single-service cases.
            if (isCloseLoginService)
            {
                autoLoginCheckBox.IsChecked = ConfigManager.Get(StringTable.hp(798858072), false);
                autoLoginGrid.Visibility = Visibility.Visible;
            }
            else
            {
                autoLoginGrid.Visibility = Visibility.Collapsed;
            }
            // With no services there is nothing to choose, so no buttons are built.
            if (loginServiceName == null || loginServiceName.Count == 0)
            {
                if (!isCloseLoginService)
                {
                    optionsGrid.Visibility = Visibility.Collapsed;
                }
                return;
            }
            // With exactly one service no choice is offered either, so the single-option panel is
            // collapsed and the content is centered.
            if (loginServiceName.Count == 1)
            {
                if (!isCloseLoginService)
                {
                    optionsGrid.Visibility = Visibility.Collapsed;
                }
                singleOptionPanel.Visibility = Visibility.Collapsed;
                contentGrid.VerticalAlignment = VerticalAlignment.Center;
                return;
            }
            foreach (var item in loginServiceName)
            {
                var loginPanel = new StackPanel
                {
                    Orientation = System.Windows.Controls.Orientation.Horizontal,
                };
                // Each underscore in the service name is doubled in the displayed text.
                var loginServiceItemText = new TextBlock
                {
                    VerticalAlignment = VerticalAlignment.Center,
                    Text = item.Replace("_", "__"),
                    Style = (Style)this.optionsPanel
                        .FindResource("LoginServiceItemTextStyle"),
                };

                var loginServiceItemRadioButton = new RadioButton
                {
                    Tag = item,
                    GroupName = @"LoginServices",
                    ClickMode = ClickMode.Release
                };
                // Attached before IsChecked is set below, so the default selection is itself
                // written to the registry and config while the panel is being built.
                loginServiceItemRadioButton.Checked += (sender, args) =>
                {
                    if (sender is RadioButton serviceRadioButton)
                    {
                        var serverName = (string)serviceRadioButton.Tag;
                        RegistryHelper.SetRegistryValue(ConfigManager.Get<string>(StringTable.hp(798860064), null), StringTable.hp(798858023), serverName);
                        ConfigManager.Set(StringTable.hp(798858023), serverName);
                    }
                };
                loginServiceItemRadioButton.Style = (Style)this.optionsPanel
                    .FindResource("LoginServiceRadioStyle");

                //选中第一个
                if (string.Equals(item, curLoginServiceName) || loginServiceName.Count == 1 ||
                    !curService)
                {
                    // Example: with list ["A","B"] and saved "C", curService is false, so "A" is
                    // checked and curService becomes true, leaving "B" unchecked; with saved "B",
                    // only "B" is checked. The shared GroupName keeps a single selection.
                    loginServiceItemRadioButton.IsChecked = true;
                    curService = true;
                }
                loginPanel.Children.Add(loginServiceItemText);
                loginPanel.Children.Add(loginServiceItemRadioButton);
                optionsPanel.Children.Add(loginPanel);
            }
        }
        #endregion

        #region 隐藏
        /// <summary>
        /// Only hides this control.
        /// </summary>
        private void HyperLink_OpenUri(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Hidden;
        }
        #endregion
        
        #region 切换语言
        public event EventHandler LanguageButtonClick;

        private void LangButton_Checked(object sender, RoutedEventArgs e)
        {
            if (_isInitialized)
            {
                if (sender is RadioButton c)
                {
                    // The button's Content holds the language code, which is used both to switch
                    // the language and to load its dictionary.
                    LocalizationManager.Instance.ChangeLanguage(c.Content.ToString());
                    AppState.GetInstance().MainModels.LocalizedResource =
                        LocalizationManager.Instance.GetResourcesDictionary(c.Content.ToString());

                    //保存语言设置
                    RegistryHelper.SetRegistryValue(ConfigManager.Get<string>(StringTable.hp(798860064), null), StringTable.hp(798861384), c.Content.ToString());
                    // Saved under the key SetLangResource reads, so the choice is preselected the
                    // next time the panel is built.
                    ConfigManager.Set(StringTable.hp(798861384), c.Content.ToString());

                    // Raised after the new dictionary is in place, so handlers see the switched
                    // resources.
                    LanguageButtonClick?.Invoke(sender, e);
                }
            }
        }
        #endregion

        #region SecureChecked
        /// <summary>
        /// Stores one StringTable value under the key that seeds autoLoginCheckBox; any failure is
        /// swallowed, so the checkbox can show a state that was not saved.
        /// </summary>
        private void SecureChecked(object sender, RoutedEventArgs e)
        {
            try
            {
                RegistryHelper.SetRegistryValue(ConfigManager.Get<string>(StringTable.hp(798860064), null),
                    StringTable.hp(798858072), StringTable.hp(798860126));
                ConfigManager.Set(StringTable.hp(798858072), StringTable.hp(798860126));
            }
            catch (Exception)
            {
                // ignored
            }
        }
        #endregion

        #region SecureUnchecked
        /// <summary>
        /// Mirrors SecureChecked, storing the other value under the same key.
        /// </summary>
        private void SecureUnchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                RegistryHelper.SetRegistryValue(ConfigManager.Get<string>(StringTable.hp(798860064), null),
                    StringTable.hp(798858072), StringTable.hp(798859177));
                ConfigManager.Set(StringTable.hp(798858072), StringTable.hp(798859177));
            }
            catch (Exception)
            {
                // ignored
            }
        }
        #endregion
    }
}
