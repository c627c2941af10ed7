// Stands in for the maker's in-house local notifications library (MIVEFEN.Notifications and
// .Internal): scheduled notifications are written to the log, nothing is shown.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MIVEFEN.Notifications
{
    public class NotificationChannel
    {
        public enum ChannelImportance
        {
            Low,
            Default,
            High
        }

        public readonly string Id;
        public string DisplayName;
        public string Description;
        public ChannelImportance Importance = ChannelImportance.Default;
        public bool VibrationEnabled;
        public bool SoundEnabled;

        public NotificationChannel(string id)
        {
            Id = id;
        }
    }

    public class Notification
    {
        public readonly int AndroidId;
        public readonly NotificationChannel Channel;
        public string IconName;
        public DateTime TimeToFire;
        public string Status;
        public string Title;
        public string Content;

        public Notification(int androidId, NotificationChannel channel)
        {
            AndroidId = androidId;
            Channel = channel;
        }
    }
}

namespace MIVEFEN.Notifications.Internal
{
    public abstract class NotificationsBase<T> : MonoBehaviour where T : NotificationsBase<T>
    {
        protected List<NotificationChannel> channels = new List<NotificationChannel>();
        private bool nativeLogs;

        protected virtual void InitChannels()
        {
        }

        protected void InitInternal(bool nativeLogs)
        {
            this.nativeLogs = nativeLogs;
            InitChannels();
            Log("ready with " + channels.Count + " channel(s)");
        }

        /// <summary>The app is never opened from a notification here, so there is no id.</summary>
        protected string GetCurrentStartNotifIdString()
        {
            return string.Empty;
        }

        protected NotificationChannel GetChannel(string id)
        {
            return channels.Find(c => c.Id == id);
        }

        protected void SetNotification(Notification notification)
        {
            Log("scheduled #" + notification.AndroidId + " at " + notification.TimeToFire + ": " + notification.Title + " / " + notification.Content);
        }

        protected void RemoveAll(bool alsoDelivered)
        {
            Log("all cancelled");
        }

        private void Log(string message)
        {
            if (nativeLogs)
            {
                Debug.Log("[Notifications] " + message);
            }
        }
    }
}
