// Stand-in for Mono.Android's Android.Content, Android.Content.PM, Android.Manifest and Android.Net (not the real
// library): the members PrinoVia calls. StartActivity records the intent; an ACTION_VIEW that no app on the
// device handles (a file whose MIME type is unknown) throws ActivityNotFoundException, as Android does.
using System;
using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Android.Webkit;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";

        private static readonly NotificationManager notificationManager = new NotificationManager();

        public Java.Lang.Object GetSystemService(string name)
        {
            // Only the notification name gives a service here; Android returns a manager for each
            // of its known service names.
            return name == NotificationService ? notificationManager : null;
        }

        public void StartActivity(Intent intent)
        {
            // Fixed rules decide whether an app takes the intent. Android asks the installed apps,
            // and also throws for an explicit component that the manifest does not declare.
            bool handled = intent.Component != null
                || intent.Action == Intent.ActionView && intent.Data != null
                   && (intent.Data.Scheme == "http" || intent.Data.Scheme == "https" || MimeTypeMap.Singleton.HasMimeType(intent.Type));
            if (!handled)
                throw new ActivityNotFoundException("No Activity found to handle " + intent);
            DeviceLog.Add(new DeviceRecord("activity", null, intent: intent));
        }

        public Permission CheckSelfPermission(string permission)
        {
            lock (DeviceLog.Granted)
                return DeviceLog.Granted.Contains(permission) ? Permission.Granted : Permission.Denied;
        }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public string Action { get; }
        public Android.Net.Uri Data { get; private set; }
        public string Type { get; private set; }
        public Type Component { get; }
        public ActivityFlags Flags { get; private set; }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public override string ToString()
        {
            return "Intent {" + (Action != null ? " act=" + Action : "") + (Data != null ? " dat=" + Data : "")
                + (Type != null ? " typ=" + Type : "") + " flg=0x" + ((int)Flags).ToString("x")
                + (Component != null ? " cmp=" + Component.FullName : "") + " }";
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x04000000,
        NewTask = 0x10000000,
        SingleTop = 0x20000000
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum LaunchMode
    {
        SingleTask = 2
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}

namespace Android
{
    public sealed class Manifest
    {
        public static class Permission
        {
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        private readonly string text;

        private Uri(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// A text that starts with a colon gives null here, where Android gives an empty scheme.
        /// </summary>
        public string Scheme => text.IndexOf(':') > 0 ? text.Substring(0, text.IndexOf(':')) : null;

        public static Uri FromFile(Java.IO.File file)
        {
            // The path goes in unencoded; Android's Uri.fromFile encodes it, so a space shows as
            // %20.
            return new Uri("file://" + file.AbsolutePath);
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public override string ToString()
        {
            return text;
        }
    }
}
