/*
 * Keeps launcher notifications in a JSON file in the working directory and mirrors the visible
 * ones in an observable collection, shared through a locked singleton. Edits read the list through
 * ReadFromFile, which keeps every stored item. Display goes through LoadNotifications, which also
 * drops week-old items from the file, hides future-dated and other-environment items, and sorts
 * newest first. Each edit reads the whole file, changes the list and writes all of it back through
 * SaveToFile. Reload refreshes the collection and the app-state unread flag only when the file's
 * contents differ from what is shown.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

using Valvoto.Launcher.Config;

using NotificationItem = Launcher.NotificationPanel.NotificationItem;

public sealed class NotificationStore
{
    private static NotificationStore instance;

    /// <summary>
    /// Holds only what LoadNotifications shows. RemoveById changes it directly, while
    /// SaveNotification, SetReadState and MarkDueAsRead change only the file until Reload runs.
    /// </summary>
    public ObservableCollection<NotificationItem> Notifications;
    private string filePath = string.Empty;

    public NotificationStore()
    {
        // The path is built from the current working directory, so it depends on where the process
        // was started.
        filePath = Path.Combine(Directory.GetCurrentDirectory(), StringTable.hp(798860570));
        // Loading before the file exists is harmless, because LoadNotifications gives an empty
        // list for a missing file; the empty file is created right after.
        Notifications = new ObservableCollection<NotificationItem>(LoadNotifications());
        EnsureFileExists();
    }

    private static readonly object syncRoot = new();
    public static NotificationStore GetInstance()
    {
        // The lock means concurrent first calls share a single instance.
        lock (syncRoot)
        {
            instance ??= new NotificationStore();
            return instance;
        }
    }

    private void EnsureFileExists()
    {
        if (!File.Exists(filePath))
        {
            // Dispose closes the new handle at once, so later reads and writes can open the file.
            File.Create(filePath).Dispose();
        }
    }

    /// <summary>
    /// Save all notifications to a JSON file
    /// </summary>
    public void SaveToFile(List<NotificationItem> notifications)
    {
        try
        {
            // A null list writes nothing and leaves the file as it is.
            if (notifications == null) return;

            string json = JsonConvert.SerializeObject(notifications, Formatting.Indented);
            // The whole file is replaced with the given list; write errors are only logged.
            File.WriteAllText(filePath, json);
        }
        catch (Exception ex)
        {
            Console.WriteLine(StringTable.hp(798860579) + ex.Message);
        }
    }

    public void Reload()
    {
        try
        {
            List<NotificationItem> notifications = LoadNotifications();

            // Items are compared at the same index on Id, IsRead, Contents and UTCTime, so the
            // same items in a different order still count as a change.
            bool isMatching = notifications.Count == Notifications.Count && !notifications.Where(
                (n, i) => n.Id != Notifications[i].Id || n.IsRead != Notifications[i].IsRead || n.Contents != Notifications[i].Contents || n.UTCTime != Notifications[i].UTCTime).Any();

            if (isMatching) return;

            // The collection object itself is kept and refilled, so every holder of its reference
            // sees the new items.
            Notifications?.Clear();
            foreach (var item in notifications)
                Notifications?.Add(item);
            UpdateUnreadFlag(notifications);
        }
        catch (Exception)
        {
        }
    }

    public void SaveNotification(NotificationItem notification)
    {
        try
        {
            if (notification == null) return;

            var notifications = ReadFromFile();
            // Matching is by Id; when several stored items share an Id, only the first is
            // replaced.
            var stored = notifications.FirstOrDefault(n => n.Id == notification.Id);
            if (stored != null)
            {
                var storedIndex = notifications.IndexOf(stored);
                bool storedIsRead = stored.IsRead;
                notifications[storedIndex] = notification;
                // The incoming item takes the stored read state, so a notice already read stays
                // read when the same Id arrives again.
                notifications[storedIndex].IsRead = storedIsRead;
            }
            else
            {
                notifications.Add(notification);
            }
            SaveToFile(notifications);
        }
        catch (Exception ex)
        {
            Console.WriteLine(StringTable.hp(798860635) + ex.Message);
        }
    }

    public void RemoveById(string id)
    {
        try
        {
            if (string.IsNullOrEmpty(id)) return;

            var notifications = ReadFromFile();
            var notification = notifications.FirstOrDefault(n => n.Id == id);
            if (notification != null)
            {
                notifications.Remove(notification);
                SaveToFile(notifications);
            }

            // The in-memory collection is updated even when the file held no such Id.
            var currentNotification = Notifications.FirstOrDefault(n => n.Id == id);
            if (currentNotification != null)
            {
                Notifications.Remove(currentNotification);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(StringTable.hp(798860661) + id + StringTable.hp(798860717) + ex.Message);
        }
    }

    public List<NotificationItem>? ReadFromFile()
    {
        if (!File.Exists(filePath))
            return [];
        try
        {
            string content = File.ReadAllText(filePath);
            if (string.IsNullOrWhiteSpace(content))
                return [];
            var data = JsonConvert.DeserializeObject<List<NotificationItem>>(content);
            return data ?? [];
        }
        catch (JsonException)
        {
            return [];
        }
        catch
        {
            // A file that cannot be read gives null, so no caller saves over the stored notices.
            return null;
        }
    }

    public List<NotificationItem> LoadNotifications()
    {
        if (!File.Exists(filePath))
            return [];
        try
        {
            string content = File.ReadAllText(filePath);
            if (string.IsNullOrWhiteSpace(content))
                return [];
            var data = JsonConvert.DeserializeObject<List<NotificationItem>>(content);

            //Remove TTL Notification
            data = RemoveExpired(data);
            // Hides items scheduled for the future and those whose Environment differs from the
            // configured value; RemoveExpired has already written the unfiltered list back.
            var filteredNotifications = data?.Where(n => n.UTCTime <= DateTime.UtcNow).Where(n => n.Environment == ConfigManager.Get<string>(StringTable.hp(798865359))).ToList();

            return filteredNotifications?.OrderByDescending(n => n.UTCTime).ToList() ?? [];
        }
        catch (JsonException)
        {
            return [];
        }
        catch (Exception)
        {
            // Any read or parse failure shows an empty list instead of throwing.
            return [];
        }
    }

    public void SetReadState(string id, bool isRead)
    {
        try
        {
            List<NotificationItem>? notificationList = ReadFromFile();
            NotificationItem? targetNotification = notificationList.FirstOrDefault(n => n.Id == id);

            if (targetNotification != null)
            {
                targetNotification.IsRead = isRead;
                SaveToFile(notificationList);
            }
        }
        catch (Exception)
        {
        }
    }

    public void MarkDueAsRead()
    {
        List<NotificationItem>? notificationList = ReadFromFile();
        if (notificationList == null) return;

        // Collects the Ids of items due now or earlier. An item with a future time that shares an
        // Id with a due item is marked as well.
        var reads = notificationList.Where(n => n.UTCTime <= DateTime.UtcNow).Select(n => n.Id).ToHashSet();

        foreach (var item in notificationList)
        {
            if (reads.Contains(item.Id))
            {
                item.IsRead = true;
            }
        }

        SaveToFile(notificationList);
    }

    public void UpdateUnreadFlag(List<NotificationItem>? notifications)
    {
        // With no list given, it falls back to the filtered display list from LoadNotifications,
        // which may also prune expired items from the file.
        notifications ??= LoadNotifications();
        bool hasUnreadMessage = notifications.Any(n => !n.IsRead);
        AppState.GetInstance().MainModels.UnreadNotify = hasUnreadMessage;
    }

    public List<NotificationItem> RemoveExpired(List<NotificationItem>? notifications)
    {
        if (notifications == null)
            return [];

        // An item 8 days old falls before the cutoff and is removed, while one 6 days old stays.
        var cutoffDate = DateTime.UtcNow.AddDays(-7);
        int removedCount = notifications.RemoveAll(n => n.UTCTime < cutoffDate);

        // Writing only when something was removed keeps each load from rewriting an unchanged
        // file.
        if (removedCount > 0)
        {
            SaveToFile(notifications);
        }

        return notifications;
    }
}
