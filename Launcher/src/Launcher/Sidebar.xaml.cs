/*
 * Builds the launcher's settings panel and keeps its controls in step with stored configuration.
 * The constructor sets the data context, then fills the language buttons, the tray and playtime
 * toggles and the close-program options from ConfigManager values. Every user change is written
 * both to the registry under the ProgramDataPath key and back into ConfigManager, and some changes
 * are also raised as events for the host window. MessageFormatConverter is a multi-binding
 * converter whose first bound value picks how the other two values are combined into display text.
 */
using System;
using System.Collections.Generic;
using Valvoto.Launcher.Config;
using Valvoto.Launcher.Localization;
using Valvoto.Launcher.Models;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Text.RegularExpressions;

namespace Launcher
{
    /// <summary>
    /// Sidebar.xaml에 대한 상호 작용 논리
    /// </summary>
    public sealed partial class LauncherSettingsPanel : UserControl
    {
        /// <summary>
        /// Stays false until all three Initialize methods have run, so language Checked handlers do
        /// nothing while the constructor is still building the panel.
        /// </summary>
        private bool isInitialized;
        private static LauncherSettingsPanel instance;

        /// <summary>
        /// Raised after a language change has been applied and saved, with the clicked radio button
        /// as sender.
        /// </summary>
        public event EventHandler LanguageButtonClick;

        private static readonly object locker = new object();

        public LauncherSettingsPanel()
        {
            InitializeComponent();
            DataContext = AppState.GetInstance().MainModels;

            InitializeLanguage();
            InitializePlayingTime();
            InitializeCloseOptions();

            isInitialized = true;
        }

        /// <summary>
        /// Creates the shared panel on first call; the lock keeps two threads from both seeing null
        /// and building two panels.
        /// </summary>
        public static LauncherSettingsPanel GetInstance()
        {
            lock (locker)
            {
                if (instance == null)
                {
                    instance = new LauncherSettingsPanel();
                }
                return instance;
            }
        }

        private void InitializeLanguage()
        {
            // The stored language code both loads the initial resource dictionary and decides
            // which generated button starts checked.
            string selectLanguage = ConfigManager.Get<string>("Lang", null);
            AppState.GetInstance().MainModels.LocalizedResource = LocalizationManager.Instance.GetResourcesDictionary(selectLanguage);

            foreach (var language in LocalizationManager.Instance.ListResources())
            {
                // The Name drops the "StringResources_" prefix, while Content keeps the full code,
                // which is what the handlers compare and save.
                RadioButton radioButton = new RadioButton()
                {
                    Name = language.Code.Replace("StringResources_", string.Empty),
                    Style = (Style)FindResource("CircleRadioButtonStyle"),
                    Content = language.Code,
                };

                // IsChecked is set here, before the Checked handler below is attached, so the
                // initial selection does not write anything back.
                if (selectLanguage == radioButton.Content.ToString())
                {
                    radioButton.IsChecked = true;
                }

                // The template's TextBlock only exists once the button is loaded, so the display
                // name is filled in then rather than through Content.
                radioButton.Loaded += (s, e) =>
                {
                    TextBlock presenter = radioButton.Template.FindName("languageButtonName", radioButton) as TextBlock;
                    if (presenter != null)
                    {
                        presenter.Text = language.Name;
                    }
                };

                radioButton.Checked += (s, e) =>
                {
                    // Switches the resources, updates the bound dictionary, saves the code in the
                    // registry and config, and then notifies listeners, in that order.
                    if (isInitialized)
                    {
                        LocalizationManager.Instance.ChangeLanguage(radioButton.Content.ToString());
                        AppState.GetInstance().MainModels.LocalizedResource = LocalizationManager.Instance.GetResourcesDictionary(radioButton.Content.ToString());
                        // registry에 저장
                        RegistryHelper.SetRegistryValue(ConfigManager.Get<string>("ProgramDataPath"), "Lang", radioButton.Content.ToString());
                        ConfigManager.Set<string>("Lang", radioButton.Content.ToString());
                        LanguageButtonClick?.Invoke(s, e);
                    }
                };

                LanguageWrapPanel.Children.Add(radioButton);
            }
        }

        private void InitializePlayingTime()
        {
            // The tray and notification options are only shown, and only read from config, when
            // playtime display is enabled.
            bool showPlaytime = ConfigManager.Get<bool>("ShowPlaytime", false);
            if (showPlaytime)
            {
                // A missing DisplaySystrayMode value reads as null and shows the tray toggle as
                // on, while a stored value is used as it is.
                bool? allHide = ConfigManager.Get<bool?>("DisplaySystrayMode");
                if (allHide is null)
                {
                    SystemTrayToggle.IsChecked = true;
                }
                else
                {
                    SystemTrayToggle.IsChecked = ConfigManager.Get<bool>("DisplaySystrayMode", false);
                }

                NotifyToggle.IsChecked = ConfigManager.Get<bool>("PlayTimeHide");
                TrayOptionsGrid.Visibility = Visibility.Visible;
            }
            else
            {
                TrayOptionsGrid.Visibility = Visibility.Collapsed;
            }
        }

        private void InitializeCloseOptions()
        {
            string activeProgramCloseOption = ConfigManager.Get<string>("ActiveProgramCloseOption", null);
            List<string> programCloseOptions = ConfigManager.Get<List<string>>("ProgramCloseOptions", null);
            bool closeProgramOption = ConfigManager.Get<bool>("IsLauncherCloseProgramRenderer", false);
            // True when there is no option list or the stored option is not in it; then the first
            // generated button is checked instead.
            bool isDefaultValue = programCloseOptions == null || !programCloseOptions.Contains(activeProgramCloseOption);

            if (closeProgramOption)
            {
                AutoLoginCheckBox.IsChecked = ConfigManager.Get<bool>("IsLauncherCloseProgram", false);
                AutoLoginGrid.Visibility = Visibility.Visible;
            }
            else
            {
                AutoLoginGrid.Visibility = Visibility.Collapsed;
            }

            // With no options nothing is built, and the whole group is hidden unless the
            // close-program checkbox is being shown in it.
            if (programCloseOptions == null || programCloseOptions.Count == 0)
            {
                if (!closeProgramOption)
                {
                    ServerGroupGrid.Visibility = Visibility.Collapsed;
                }
                return;
            }
            else if (programCloseOptions.Count == 1)
            {
                // A single option gets no choice buttons: its panel is hidden and the language
                // grid is centred in the space left over.
                if (!closeProgramOption)
                {
                    ServerGroupGrid.Visibility = Visibility.Collapsed;
                }
                SingleServerPanel.Visibility = Visibility.Collapsed;
                LanguageGrid.VerticalAlignment = VerticalAlignment.Center;
            }
            else
            {
                // Tracks the first row so every later row gets a 100-wide spacer before its
                // button.
                var isFirst = true;
                foreach (var option in programCloseOptions)
                {
                    StackPanel stackPanel = new StackPanel();
                    stackPanel.Orientation = Orientation.Horizontal;

                    TextBlock textBlock = new TextBlock();
                    textBlock.VerticalAlignment = VerticalAlignment.Center;
                    textBlock.Text = option.Replace("_Process", " process");
                    textBlock.Style = (Style)ServerListPanel.FindResource("NotifyToggleOptionTitle");
                    textBlock.Margin = new Thickness(0, -2, 0, 0);

                    RadioButton radioButton = new RadioButton();
                    // The option is stored in the Name so the Checked handler can get it back by
                    // removing the prefix, e.g. "activeCloseProgramA_Process" saves "A_Process".
                    radioButton.Name = "activeCloseProgram" + option;
                    radioButton.GroupName = "activeCloseProgram";
                    radioButton.ClickMode = ClickMode.Release;
                    radioButton.Checked += (s, e) =>
                    {
                        if (s is RadioButton checkedButton)
                        {
                            var value = checkedButton.Name.Replace("activeCloseProgram", string.Empty);
                            RegistryHelper.SetRegistryValue(ConfigManager.Get<string>("ProgramDataPath"), "ActiveProgramCloseOption", value);
                            ConfigManager.Set<string>("ActiveProgramCloseOption", value);
                        }
                    };
                    radioButton.Style = (Style)ServerListPanel.FindResource("CheckBoxRadioButton");
                    // Because the Checked handler is already attached, checking a button here also
                    // saves its option. For options ["A_Process", "B_Process"] with a stored "C",
                    // isDefaultValue starts true, so A is checked and saved and the flag is
                    // cleared, leaving B unchecked.
                    if (option == activeProgramCloseOption || programCloseOptions.Count == 1 || isDefaultValue)
                    {
                        radioButton.IsChecked = true;
                        isDefaultValue = false;
                    }

                    if (isFirst)
                    {
                        isFirst = false;
                    }
                    else
                    {
                        var blankBlock = new Grid();
                        blankBlock.Width = 100;
                        stackPanel.Children.Add(blankBlock);
                    }
                    stackPanel.Children.Add(radioButton);
                    stackPanel.Children.Add(textBlock);
                    ServerListPanel.Children.Add(stackPanel);
                }
            }
        }

        /// <summary>
        /// Hidden, not Collapsed, so the panel keeps its layout space while it is not shown.
        /// </summary>
        private void Open_LanguageContainer(object s, EventArgs e)
        {
            Visibility = Visibility.Hidden;
        }

        private void StartOption_Click(object sender, RoutedEventArgs e)
        {
            // Saves the checkbox state to the registry and to config so both stores hold the same
            // value.
            bool value = AutoLoginCheckBox.IsChecked.Value;
            RegistryHelper.SetRegistryValue(ConfigManager.Get<string>("ProgramDataPath"), "IsLauncherCloseProgram", value);
            ConfigManager.Set<bool>("IsLauncherCloseProgram", value);
        }

        private void StartResident_Click(object sender, RoutedEventArgs e)
        {
            // Turning the tray mode on is saved at once; turning it off is held back until the
            // tray dialog confirms.
            bool value = SystemTrayToggle.IsChecked.Value;

            if (value)
            {
                RegistryHelper.SetRegistryValue(ConfigManager.Get<string>("ProgramDataPath"), "DisplaySystrayMode", value);
                ConfigManager.Set<bool>("DisplaySystrayMode", value);
            }
            else
            {
                // Re-checks the toggle and shows the dialog; only its SetSystemTrayOff callback
                // unchecks the toggle and saves the captured false value.
                this.SystemTrayToggle.IsChecked = true;
                this.TrayIconControl.Visibility = Visibility.Visible;
                // 다이얼로그의 SetSystemTrayOff 이벤트 핸들러 등록
                TrayIconControl.SetSystemTrayOff += () =>
                {
                    this.SystemTrayToggle.IsChecked = false;
                    RegistryHelper.SetRegistryValue(ConfigManager.Get<string>("ProgramDataPath"), "DisplaySystrayMode", value);
                    ConfigManager.Set<bool>("DisplaySystrayMode", value);
                };
            }

        }

        /// <summary>
        /// Carries the new PlayTimeHide value to listeners after it has been saved.
        /// </summary>
        public event EventHandler<bool> NotifyButtonClick;
        private void PlayingTime_Click(object sender, RoutedEventArgs e)
        {
            bool value = NotifyToggle.IsChecked.Value;
            RegistryHelper.SetRegistryValue(ConfigManager.Get<string>("ProgramDataPath"), "PlayTimeHide", value);
            ConfigManager.Set<bool>("PlayTimeHide", value);

            NotifyButtonClick?.Invoke(sender, value);
        }
    }

    /// <summary>
    /// The first bound value selects the mode: "Translation_Hidden_Character", "LanguageResource"
    /// or "ServerResource"; any other value gives UnsetValue.
    /// </summary>
    internal sealed class MessageFormatConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // An unresolved first binding yields UnsetValue, so WPF falls back as if no value had
            // been produced.
            if (values[0] != System.Windows.DependencyProperty.UnsetValue)
            {
                if (values[0].ToString() == "Translation_Hidden_Character")
                {
                    object format = values[1];
                    // Removes Hangul syllables and jamo from the third value before it goes into
                    // the format; format "{0}!" with "abc가" gives "abc!".
                    string replaced = System.Text.RegularExpressions.Regex.Replace(values[2].ToString(), "[가-힣ㄱ-ㅎㅏ-ㅣ]", string.Empty);
                    return string.Format(format.ToString(), replaced);
                }

                if (values[0].ToString() == "LanguageResource")
                {
                    // The third value is a key into the current language dictionary, and the
                    // second value fills "{0}" only when the text has that placeholder and the
                    // value is not null.
                    string value = AppState.GetInstance().MainModels.LocalizedResource[values[2].ToString()];
                    if (value.Contains("{0}") && values[1] != null)
                    {
                        return string.Format(value, values[1].ToString());
                    }
                    else
                    {
                        return value;
                    }
                }
                if (values[0].ToString() == "ServerResource")
                {
                    // The second value is the format and the third is its argument, so "Server
                    // {0}" with "1" gives "Server 1".
                    return string.Format(values[1].ToString(), values[2].ToString());
                }
            }

            return System.Windows.DependencyProperty.UnsetValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // These bindings only run from source to target, so converting back throws
            // NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
