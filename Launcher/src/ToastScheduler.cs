/*
 * Shows Windows toast notifications right away, schedules them for a later time with an optional
 * downloaded hero image, and removes scheduled ones, all keyed by a tag string. GetInstance hands
 * out one shared instance, and building an instance first clears every toast already in the
 * schedule. Scheduling runs on a thread-pool task and is skipped when a boolean config setting is
 * off. It replaces an earlier entry with the same tag. Afterwards it may start a timer that raises
 * ScheduledNotificationOn on the UI dispatcher just after the scheduled moment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Threading;
using Microsoft.Toolkit.Uwp.Notifications;
using Valvoto.Launcher.Config;
using Windows.UI.Notifications;

internal sealed class ToastScheduler {
    /// <summary>
    /// Created lazily by GetInstance under instanceLock.
    /// </summary>
    private static ToastScheduler instance;
    public ToastScheduler() {
        ClearScheduled();
    }
    private static readonly object instanceLock = new object();
    /// <summary>
    /// Serializes the enumerate-and-remove passes in ClearScheduled and CancelScheduledByTag.
    /// </summary>
    private static readonly object scheduleLock = new object();
    /// <summary>
    /// Concurrent first callers all receive the same object, because the null check and the
    /// creation happen inside one lock.
    /// </summary>
    public static ToastScheduler GetInstance() {
        lock (instanceLock) {
            if (instance == null) {
                instance = new ToastScheduler();
            }
            return instance;
        }
    }
    /// <summary>
    /// Raised on the UI thread about two seconds after a scheduled time that was under twenty
    /// minutes away.
    /// </summary>
    public event EventHandler ScheduledNotificationOn;
    public void ShowToast(string tag, string title, string body) {
        // The returned task is not awaited, so the caller continues at once.
        ShowToastAsync(tag, title, body);
    }
    public async Task ShowToastAsync(string tag, string title, string body) {
        try {
            new ToastContentBuilder()
                .AddText(title)
                .AddText(body)
                .Show(toast => toast.Tag = tag);
        }
        catch (Exception ex) {
            Console.WriteLine(ex.Message);
        }
    }
    /// <summary>
    /// An empty imageUrl skips the download; any other value must parse as an absolute Uri.
    /// scheduledTime is compared with DateTime.UtcNow when the refresh timer is set up.
    /// </summary>
    public async Task ScheduleToastAsync(string tag, string headline, string body, DateTime scheduledTime, string imageUrl, string argument) {
        string imagePath = string.Empty;
        if (imageUrl != string.Empty) {
            Uri uri = new Uri(imageUrl);
            string extension = Path.GetExtension(uri.AbsolutePath);
            // A URL path without an extension gets a fixed default extension from the string
            // table.
            if (string.IsNullOrEmpty(extension)) {
                extension = StringTable.hp(798861056);
            }
            using (HttpClient client = new HttpClient()) {
                byte[] data = await client.GetByteArrayAsync(imageUrl);
                string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringTable.hp(798861077));
                if (!Directory.Exists(folder)) {
                    Directory.CreateDirectory(folder);
                }
                // The file name comes from the tag, so rescheduling the same tag overwrites that
                // tag's earlier image.
                imagePath = Path.Combine(folder, tag + StringTable.hp(798861093) + extension);
                File.WriteAllBytes(imagePath, data);
            }
        }
        await Task.Run(() => {
            try {
                // Missing or false setting returns early; the finally block still runs.
                if (!ConfigManager.Get<bool>(StringTable.hp(798860107), false)) {
                    return;
                }
                ToastNotifierCompat notifier = ToastNotificationManagerCompat.CreateToastNotifier();
                IReadOnlyList<ScheduledToastNotification> scheduled = notifier.GetScheduledToastNotifications();
                // Only the first entry with this tag is removed before the new one is added.
                foreach (ScheduledToastNotification item in scheduled)
                {
                    if (item.Tag == tag)
                    {
                        notifier.RemoveFromSchedule(item);
                        break;
                    }
                }
                ToastContentBuilder builder = new ToastContentBuilder()
                    .AddArgument(StringTable.hp(798859800), argument)
                    .AddText(headline)
                    .AddText(body);
                // The hero image is attached only when the download produced a file that still
                // exists.
                if (!string.IsNullOrEmpty(imagePath) && File.Exists(imagePath))
                {
                    builder.AddHeroImage(new Uri(imagePath));
                }
                builder.Schedule(
                    scheduledTime,
                    toast => toast.Tag = tag
                );
            }
            catch (Exception)
            {

            }
            finally
            {
                // Runs whether scheduling succeeded, threw, or was skipped by the setting.
                RaiseRefreshNotifications(scheduledTime);
            }
        });
    }
    private void RaiseRefreshNotifications(DateTime runAtUtc) {
        // Example: a time 10 minutes ahead gives 10m2s and arms the timer; 5 seconds past gives
        // -3s and does nothing; 30 minutes ahead is also skipped.
        TimeSpan delay = runAtUtc - DateTime.UtcNow;
        delay = delay.Add(TimeSpan.FromSeconds(2));
        if (delay.TotalMinutes < 20 && delay.TotalSeconds > 0) {
            // The dispatcher is used so that handlers run on the UI thread, not on the delay
            // task's thread.
            Dispatcher dispatcher = System.Windows.Application.Current.Dispatcher;
            Task.Run(async () => {
                try {
                    await Task.Delay(delay);
                    // Dispatcher로 UI 스레드에서 안전하게 이벤트 호출
                    dispatcher.Invoke(() => ScheduledNotificationOn?.Invoke(this, EventArgs.Empty));
                }
                catch (Exception) { }
            });
        }
    }
    /// <summary>
    /// Removes every scheduled toast, whatever its tag; failures are only written to the console.
    /// </summary>
    public void ClearScheduled() {
        try {
            lock (scheduleLock) {
                ToastNotifierCompat notifier = ToastNotificationManagerCompat.CreateToastNotifier();
                IReadOnlyList<ScheduledToastNotification> scheduled = notifier.GetScheduledToastNotifications();
                foreach (ScheduledToastNotification item in scheduled) {
                    notifier.RemoveFromSchedule(item);
                }
            }
        }
        catch (Exception ex) {
            Console.WriteLine(StringTable.hp(798861111) + ex.Message);
        }
    }
    /// <summary>
    /// Unlike the loop in ScheduleToastAsync, this one removes every entry with a matching tag, not
    /// just the first.
    /// </summary>
    public void CancelScheduledByTag(string tag) {
        try {
            lock (scheduleLock) {
                ToastNotifierCompat notifier = ToastNotificationManagerCompat.CreateToastNotifier();
                IReadOnlyList<ScheduledToastNotification> scheduled = notifier.GetScheduledToastNotifications();
                foreach (ScheduledToastNotification item in scheduled) {
                    if (item.Tag == tag) {
                        notifier.RemoveFromSchedule(item);
                    }
                }
            }
        }
        catch (Exception ex) {
            Console.WriteLine(StringTable.hp(798861111) + ex.Message);
        }
    }
}
