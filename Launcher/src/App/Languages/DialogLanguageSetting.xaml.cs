/*
 * Builds a dialog for choosing the interface language and the login server, adding one radio
 * button per available language and per configured server. The constructor binds to the shared
 * main models, fills both panels, and only then sets _isInitialized, so the language Checked
 * handler ignores the pre-selection made while loading. Picking a language swaps the bound
 * resource dictionary and saves the code to the registry and config. Picking a server saves its
 * address the same way. GetInstance lazily creates a single shared dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Valvoto.Launcher;
using Valvoto.Launcher.Config;
using Valvoto.Launcher.Localization;

namespace App.Languages
{
	public sealed partial class DialogLanguageSetting : UserControl
	{
		/// <summary>
		/// Stays false while LoadLanguages checks the saved language, so that check does not
		/// re-apply or re-save it.
		/// </summary>
		private bool _isInitialized = false;
		private static DialogLanguageSetting instance;

		public DialogLanguageSetting()
		{

			InitializeComponent();

			this.DataContext = AppState.GetInstance().MainModels;

			LoadLanguages();

			LoadServers();

			_isInitialized = true;
		}
        static readonly object _locker = new object();

        public static DialogLanguageSetting GetInstance()
        {
            // The lock ensures concurrent first callers all get the same instance.
            lock(_locker)
            {
				if (instance == null)
                {
                    instance = new DialogLanguageSetting();
                }
            }

            return instance;
        }

		/// <summary>
		/// Expanded shows the details grid at height 500, and collapsed hides it at height 300.
		/// </summary>
		public void SetExpanded(bool isExpanded)
		{
			if (isExpanded)
			{
				DetailsGrid.Visibility = Visibility.Visible;
				ContentGrid.Height = 500;
				ContentGrid.VerticalAlignment = VerticalAlignment.Center;
				ContentGrid.HorizontalAlignment = HorizontalAlignment.Center;
			}
			else
			{
				DetailsGrid.Visibility = Visibility.Collapsed;
				ContentGrid.Height = 300;
				ContentGrid.VerticalAlignment = VerticalAlignment.Center;
				ContentGrid.HorizontalAlignment = HorizontalAlignment.Center;

			}
		}

		private void OnCloseClick(object sender, RoutedEventArgs e)
		{
			this.Visibility = Visibility.Hidden;
		}

		private void LoadLanguages()
		{
			string language = ConfigManager.Get<string>("ps_registry_language");
			AppState.GetInstance().MainModels.LocalizedResource = LocalizationManager.Instance.GetResourcesDictionary(language);

			
			foreach (var item in LocalizationManager.Instance.ListResources())
			{
				// The language code becomes the button's content, which the Checked handler reads
				// back as the language to apply.
				var radioButton = new RadioButton
				{
					Name = item.Code.Replace("ps_",string.Empty),
					Style = (Style)FindResource("RadioButtonOnLanguageStyle"),
					Content = item.Code
				};

				if (language == radioButton.Content.ToString())
				{
					radioButton.IsChecked = true;
				}

				// The text block lives inside the button's template, which exists only once the
				// button has loaded. The block then shows the display name instead of the code.
				radioButton.Loaded += (sender, e) => {
					var localizationText = radioButton.Template.FindName(Definitions.RESOURCE_NAME_TEXT, radioButton) as TextBlock;
					if (localizationText != null)
					{
						localizationText.Text = item.Name;
					}
				};

				radioButton.Checked += (sender, e) => {
					if (_isInitialized)
					{
						if (sender is RadioButton button)
						{
							LocalizationManager.Instance.ChangeLanguage(button.Content.ToString());

							AppState.GetInstance().MainModels.LocalizedResource =
								LocalizationManager.Instance.GetResourcesDictionary(button.Content.ToString());

							// The choice goes to the registry under the configured key and is also
							// mirrored into the in-memory config.
							RegistryHelper.SetRegistryValue(
								ConfigManager.Get<string>(Definitions.REGISTRY_KEY),
								"ps_registry_language",
								button.Content.ToString());

							ConfigManager.Set("ps_registry_language", button.Content.ToString());
						}
					}
				};

				LanguagePanel.Children.Add(radioButton);
			}
			
		}

		private void LoadServers()
		{
			
			var servers = ConfigManager.Get<List<string>>("ps_registry_server");
			var defaultServer = ConfigManager.Get<string>("ps_registry_server_loginAddress");
			// This is false when the saved address is missing from the list. Example: servers [A,
			// B] with saved C checks A.
			bool hasSelection = servers != null && servers.Contains(defaultServer);
			if (servers == null || servers.Count == 0)
				return;

			// With a single server there is nothing to choose, so no buttons are created and
			// nothing is saved.
			if (servers.Count == 1)
			{
				SingleItemGrid.Visibility = Visibility.Collapsed;
				ContentGrid.VerticalAlignment = VerticalAlignment.Center;
				return;
			}

			foreach (var server in servers)
			{
				var itemPanel = new StackPanel();
				itemPanel.Orientation = Orientation.Horizontal;

				var label = new TextBlock();
				label.VerticalAlignment = VerticalAlignment.Center;
				label.Text = server.Replace(Definitions.REGISTRY_SERVER_KEY_DELIM, Definitions.REGISTRY_SERVER_KEY_SPACE);
				label.Style = (Style)OptionsPanel.FindResource("LabelServerStyle");

				var radioButton = new RadioButton();
				// The server string is embedded in the name, and the handler recovers it by
				// removing the prefix.
				radioButton.Name = Definitions.RESOURCE_NAME_RADIO + server;

				radioButton.GroupName = Definitions.RESOURCE_NAME_SERVER_GROUP;
				radioButton.ClickMode = ClickMode.Release;
				// This handler is attached before IsChecked is set below, so the pre-selected
				// server is written to the registry and config during loading.
				radioButton.Checked += (sender, e) =>
				{
					if (sender is RadioButton radio)
					{
						var selectedServer = radio.Name.Replace(Definitions.RESOURCE_NAME_RADIO, string.Empty);
						RegistryHelper.SetRegistryValue(
								ConfigManager.Get<string>(Definitions.REGISTRY_KEY),
								"ps_registry_server_loginAddress",
								selectedServer);
						ConfigManager.Set("ps_registry_server_loginAddress", selectedServer);
					}
				};

				radioButton.Style = (Style)OptionsPanel.FindResource("RadioButtonOnServerStyle");

				if (string.Equals(server, defaultServer) || servers.Count == 1 || !hasSelection)
				{
					radioButton.IsChecked = true;
					// Later servers fail the !hasSelection test, so only a match with the saved
					// address can check them.
					hasSelection = true; // Mark that one has been selected
				}

				itemPanel.Children.Add(label);
				itemPanel.Children.Add(radioButton);
				OptionsPanel.Children.Add(itemPanel);
			}
		}
	}
}
