// Stand-in for Plugin.PushNotification 1.2.x (not the real library): the members PrinoVia calls. A plain stand-in
// of the push service: registering gives this device a token (a new one per app process, or when reset).
// No push service delivers messages here, so the two events are kept but never raised.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Plugin.PushNotification.Abstractions;

namespace Plugin.PushNotification.Abstractions
{
    public delegate void PushNotificationDataEventHandler(object source, PushNotificationDataEventArgs e);

    public delegate void PushNotificationErrorEventHandler(object source, PushNotificationErrorEventArgs e);

    public class PushNotificationDataEventArgs : EventArgs
    {
        public PushNotificationDataEventArgs(IDictionary<string, object> data)
        {
            Data = data;
        }

        public IDictionary<string, object> Data { get; }
    }

    public class PushNotificationErrorEventArgs : EventArgs
    {
    }

    public interface IPushNotification
    {
        string Token { get; }
        Task RegisterForPushNotifications();
        event PushNotificationErrorEventHandler OnNotificationError;
        event PushNotificationDataEventHandler OnNotificationReceived;
    }
}

namespace Plugin.PushNotification
{
    public static class CrossPushNotification
    {
        public static IPushNotification Current => PushNotificationManager.Instance;
    }

    public class PushNotificationManager : IPushNotification
    {
        internal static readonly PushNotificationManager Instance = new PushNotificationManager();

        public static string DefaultNotificationChannelId { get; set; }
        public static string DefaultNotificationChannelName { get; set; }
        public static Type NotificationActivityType { get; set; }

        public static void Initialize(Context context, bool resetToken, bool createDefaultNotificationChannel = true, bool autoRegistration = true)
        {
            if (resetToken)
                Instance.Token = null;
            if (autoRegistration)
                Instance.RegisterForPushNotifications();
        }

        public string Token { get; private set; }

#pragma warning disable CS0067
        public event PushNotificationErrorEventHandler OnNotificationError;
        public event PushNotificationDataEventHandler OnNotificationReceived;
#pragma warning restore CS0067

        public Task RegisterForPushNotifications()
        {
            if (string.IsNullOrEmpty(Token))
                Token = Guid.NewGuid().ToString("N");
            return Task.CompletedTask;
        }
    }
}
