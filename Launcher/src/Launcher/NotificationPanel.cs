/*
 * Shows a list of notifications from a shared store and lets the user open, read, delete and
 * dismiss them. The store and toast scheduler are app-wide singletons that this panel uses but
 * does not create. Each change to the store ends in RefreshBanner, which reloads the store,
 * switches the layout by item count and recomputes the unread flag. Outside code adds items
 * through AddNotification. ScheduleNotificationsAsync hands future notices to the toast scheduler,
 * and the scheduler's event brings the panel back through RefreshBanner.
 */
using SkiaSharp.Skottie;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Valvoto.Launcher.Config;

namespace Launcher
{
    /// <summary>
    /// NotificationPanel.xaml에 대한 상호 작용 논리
    /// </summary>
    public sealed partial class NotificationPanel : UserControl
    {
        /// <summary>
        /// Raised only by the close button handler, so the host window can hide or remove the
        /// panel.
        /// </summary>
        public event EventHandler ClosedBtnClicked;

        private NotificationStore _store = NotificationStore.GetInstance();
        private ToastScheduler _toastScheduler = ToastScheduler.GetInstance();
        public NotificationPanel()
        {
            InitializeComponent();
            // The DataContext is the app-wide main model rather than the notifications; the list
            // gets its items separately through ItemsSource below.
            DataContext = AppState.GetInstance().MainModels;

            _store.UpdateUnreadFlag(null);
            NotificationList.ItemsSource = _store.Notifications;

            // When the scheduler fires a scheduled notification, the handler reloads the panel
            // through RefreshBanner.
            ToastScheduler.GetInstance().ScheduledNotificationOn += ScheduledManager_ScheduledNotificationOn;
        }
        /// <summary>
        /// Reloads the store, then picks the layout from the count. With 0 items the banner row has
        /// height 0 and the list is visible. With 3 items the banner row is 30 high and the list is
        /// collapsed.
        /// </summary>
        public void RefreshBanner()
        {
            _store.Reload();
            if(_store.Notifications.Count == 0)
            {
                BannerRow.Height = new GridLength(0);
                ListContainer.Visibility = Visibility.Visible;
            }
            else
            {
                BannerRow.Height = new GridLength(30);
                ListContainer.Visibility = Visibility.Collapsed;
            }
            _store.UpdateUnreadFlag(null);
        }

        // 공지사항 추가 이벤트를 외부에서 호출할 수 있도록 메서드 제공
        public void AddNotification(string Id, string MessageType, string Title, string Message, DateTime UTCTime, string Environment, List<NotificationPayload> data)
        {
            // Every new item starts unread, and the caller's payload list is stored as its
            // Contents.
            NotificationItem newNotification = new NotificationItem
            {
                Id = Id,
                MessageType = MessageType,
                Contents = data,
                Title = Title,
                Message = Message,
                Environment = Environment,
                UTCTime = UTCTime,
                IsRead = false
            };

            // UI 스레드에서 안전하게 메시지 추가
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Runs through the Dispatcher because callers may be on a background thread while
                // RefreshBanner touches UI elements. Invoke blocks the caller until the save and
                // refresh finish.
                _store.SaveNotification(newNotification);
                RefreshBanner();
            });
        }

        public void RemoveNotification(string id)
        {
            // Any exception from the store is swallowed. There is no RefreshBanner call here, so
            // the list changes only on the next refresh.
            try
            {
                _store.RemoveById(id);
    
            }
            catch (Exception ex)
            {
            }
        }

        public async Task ScheduleNotificationsAsync()
        {
            try
            {
                // This localized string is used as the language key. Contents entries must equal
                // it exactly, or else the default language is tried.
                var titleLocal = Valvoto.Launcher.Localization.LocalizationManager.Instance.GetMessage("@Localization.UI_MAINPAGE_TIP");
                var messages = _store.ReadFromFile();
                if(messages != null)
                {
                    foreach(var msg in messages)
                    {
                        // Only messages whose time is still in the future are scheduled; past ones
                        // are skipped.
                        if(msg.UTCTime > DateTime.UtcNow)
                        {
                            if (msg.MessageType == "notice" && msg.Contents != null)
                            {
                                // 로컬 콘텐츠 매칭
                                var content = msg.Contents.FirstOrDefault(x => x.Language == titleLocal);
                                if(content == null)
                                {
                                    content = msg.Contents.FirstOrDefault(x => x.Language == ScheduledNotificationItem.defaultLanguage);
                                }

                                if (content != null)
                                {
                                    // Each toast is awaited in turn. If one throws, the catch
                                    // below ends the loop and later messages are not scheduled.
                                    await _toastScheduler.ScheduleToastAsync(
                                        msg.Id,
                                        content.Title,
                                        content.Message,
                                        msg.UTCTime,
                                        content.ImageUrl,
                                        content.LinkUrl
                                    );
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void ClosedBtnClicked_OnClick(object sender, RoutedEventArgs e)
        {
            // 부모 윈도우로 이벤트 전달
            ClosedBtnClicked?.Invoke(this, EventArgs.Empty);
        }

        private void messages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Clearing the selection in the finally block raises this handler again, and this
                // check makes that second call return at once.
                if (NotificationList.SelectedItem == null) return;

                // 클릭한 항목 가져오기
                NotificationItem selectedNotification = NotificationList.SelectedItem as NotificationItem;
                if (selectedNotification != null)
                {
                    if(selectedNotification.MessageType == "notice")
                    {
                        if(selectedNotification.Contents != null)
                        {
                            // Matching here is a case-insensitive prefix test against the
                            // configured launcher language, so "en-US" matches a setting of "en".
                            // This differs from the exact match in ScheduleNotificationsAsync.
                            var content = selectedNotification.Contents.FirstOrDefault(x => x.Language.StartsWith(Valvoto.Launcher.Config.ConfigManager.Get<string>(Valvoto.Launcher.Config.UIConfigKeys.LauncherLocalLanguage), StringComparison.OrdinalIgnoreCase));
                            if(content == null)
                            {
                                content = selectedNotification.Contents.FirstOrDefault(x => x.Language.StartsWith(ScheduledNotificationItem.defaultLanguage, StringComparison.OrdinalIgnoreCase));
                            }

                            // A link opens only if it parses as an absolute http or https URI;
                            // anything else is ignored without error.
                            if (content != null && !string.IsNullOrEmpty(content.LinkUrl)
                                && Uri.TryCreate(content.LinkUrl, UriKind.Absolute, out Uri linkUri)
                                && (linkUri.Scheme == Uri.UriSchemeHttp || linkUri.Scheme == Uri.UriSchemeHttps))
                            {
                                // URL을 기본 브라우저에서 열기
                                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(linkUri.AbsoluteUri) { UseShellExecute = true });
                            }
                        }
                    }

                    // 읽음 상태로 처리
                    if (!selectedNotification.IsRead)
                    {
                        // The in-memory flag raises PropertyChanged so the row updates, and the
                        // store call saves the read state.
                        selectedNotification.IsRead = true;
                        _store.SetReadState(selectedNotification.Id, true);
                    }
                }
                RefreshBanner();
            }
            catch (Exception ex)
            {
            }
            finally
            {
                // 선택 해제
                NotificationList.SelectedItem = null;
            }
        }

        private void MessageInfoSelectedBtnClicked_OnClick(object sender, RoutedEventArgs e)
        {
            // The button sits inside an item template, so its DataContext is the row's
            // NotificationItem. Other senders or contexts are ignored.
            Button button = sender as Button;
            if (button == null) return;

            // 버튼의 DataContext에서 해당 알림 객체를 가져옴
            NotificationItem notification = button.DataContext as NotificationItem;
            if (notification != null)
            {
                _store.RemoveById(notification.Id);
                RefreshBanner();
            }
        }

        private void DelAll_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is removed here; the store's MarkDueAsRead is called, then the panel
            // refreshes.
            _store.MarkDueAsRead();
            RefreshBanner();
        }

        private void ScheduledManager_ScheduledNotificationOn(object sender, EventArgs e)
        {
            RefreshBanner();
        }

        /// <summary>
        /// Only IsRead and Environment raise change notifications. Changes to the other properties
        /// after binding are not pushed to the UI.
        /// </summary>
        public sealed class NotificationItem : ObservableBase
        {
            private bool _isRead;
            private string _environment;

            public string Id { get; set; }

            public string MessageType { get; set; }

            public List<NotificationPayload> Contents { get; set; }

            public string Title { get; set; }

            public string Message { get; set; }

            public DateTime UTCTime { get; set; }

            public bool IsRead
            {
                get { return _isRead; }
                set
                {
                    // The equality check keeps a repeated assignment from raising a redundant
                    // PropertyChanged.
                    if (_isRead != value)
                    {
                        _isRead = value;
                        OnPropertyChanged(nameof(IsRead));
                    }
                }
            }

            public string Environment
            {
                get { return _environment; }
                set
                {
                    if (_environment != value)
                    {
                        _environment = value;
                        OnPropertyChanged(nameof(Environment));
                    }
                }
            }
        }
    }
}
