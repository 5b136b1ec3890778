// Stand-in for Mono.Android's Android.App (not the real library): the members PrinoVia calls, plus the entry
// Android's Instrumentation uses to create an activity. NotificationManager.Notify records the posted notification;
// Finish records the finished activity, which the OS then destroys.
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
    }

    public class Activity : Context
    {
        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        // What Instrumentation.callActivityOnCreate does on a device: the OS side's way in to OnCreate.
        public void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public void Finish()
        {
            IsFinishing = true;
            DeviceLog.Add(new DeviceRecord("finished", GetType().FullName));
            // In this stub OnDestroy runs at once inside Finish. On Android, finish only asks for
            // the close, and the OS calls onDestroy later.
            OnDestroy();
        }
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Notification : Java.Lang.Object
    {
        internal string Title;
        internal string Text;

        public NotificationFlags Flags { get; set; }
    }

    [Flags]
    public enum NotificationFlags
    {
        AutoCancel = 16
    }

    public class NotificationManager : Java.Lang.Object
    {
        public void Notify(int id, Notification notification)
        {
            DeviceLog.Add(new DeviceRecord("notification", notification.Text, notification.Title, id));
        }
    }

    public class PendingIntent : Java.Lang.Object
    {
        private PendingIntent(Intent intent)
        {
            Intent = intent;
        }

        internal Intent Intent { get; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            // requestCode and flags are ignored here, so UpdateCurrent has no effect in this stub.
            return new PendingIntent(intent);
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 0x8000000
    }
}

namespace Android.Support.V4.App
{
    using Android.App;

    public static class ActivityCompat
    {
        // The device grants every request, so the user has never refused and no rationale is due.
        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission)
        {
            return false;
        }

        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            // Each permission is granted with no dialog and no result sent back to the activity,
            // unlike Android, which asks the user and reports through OnRequestPermissionsResult.
            foreach (string permission in permissions)
            {
                lock (DeviceLog.Granted)
                    DeviceLog.Granted.Add(permission);
                DeviceLog.Add(new DeviceRecord("permission", permission));
            }
        }
    }

    public static class NotificationCompat
    {
        public class Builder
        {
            private readonly Notification notification = new Notification();

            public Builder(Context context)
            {
            }

            public Builder SetContentTitle(string title)
            {
                notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                notification.Text = text;
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                return this;
            }

            public Notification Build()
            {
                return notification;
            }
        }
    }
}
