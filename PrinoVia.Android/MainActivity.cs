/*
 * Android entry activity that starts the Xamarin.Forms app and turns incoming push messages into
 * local notifications. OnCreate configures the push plugin, subscribes both push handlers, then
 * initializes Forms, loads App and stores itself in the static field. Received push data carrying
 * a title or description becomes a notification that reopens this activity. OnDestroy removes the
 * handlers again.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;

namespace PrinoVia.Droid
{
    /// <summary>
    /// SingleTask keeps one instance in its task, so a tapped notification returns to the running
    /// activity instead of stacking a new one.
    /// </summary>
    [Activity(Label = "Raldarex", Icon = "@drawable/icon", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, LaunchMode = Android.Content.PM.LaunchMode.SingleTask)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        /// <summary>
        /// Assigned only at the end of OnCreate, so it is null until the first creation finishes.
        /// </summary>
        public static MainActivity current;
        protected override void OnCreate(Bundle bundle)
        {
            // Both layouts are assigned before base.OnCreate runs.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(bundle);

            // Notification channels exist only from API 26 (Android 8.0); older versions skip the
            // channel settings.
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                Plugin.PushNotification.PushNotificationManager.DefaultNotificationChannelId = "DefaultChannel";
                Plugin.PushNotification.PushNotificationManager.DefaultNotificationChannelName = "General";
            }

            Plugin.PushNotification.PushNotificationManager.NotificationActivityType = typeof(MainActivity);
            Plugin.PushNotification.PushNotificationManager.Initialize(this, false, true, true);

            // Subscribed after Initialize and removed in OnDestroy, so a destroyed activity does
            // not stay referenced by the plugin.
            Plugin.PushNotification.CrossPushNotification.Current.OnNotificationError += Push_OnNotificationError;
            Plugin.PushNotification.CrossPushNotification.Current.OnNotificationReceived += Push_OnNotificationReceived;

            global::Xamarin.Forms.Forms.Init(this, bundle);
            LoadApplication(new App());
            current = this;
        }

        protected override void OnDestroy()
        {
            Plugin.PushNotification.CrossPushNotification.Current.OnNotificationError -= Push_OnNotificationError;
            Plugin.PushNotification.CrossPushNotification.Current.OnNotificationReceived -= Push_OnNotificationReceived;
            base.OnDestroy();
        }

        public void Push_OnNotificationReceived(object source, Plugin.PushNotification.Abstractions.PushNotificationDataEventArgs e)
        {
            string titulo = "";
            string descripcion = "";


            // Missing keys leave the empty default. A present value that is not a string makes the
            // cast throw.
            if (e.Data.ContainsKey("titulo"))
            {
                titulo = (string)e.Data["titulo"];
            }
            if (e.Data.ContainsKey("descripcion"))
            {
                descripcion = (string)e.Data["descripcion"];
            }

            // A push with neither key, e.g. a data-only message, produces no notification.
            if (titulo == "" && descripcion == "")
            {
                return;
            }

            Intent resultIntent = new Intent(global::Android.App.Application.Context, typeof(MainActivity));
            resultIntent.SetFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTop);

            // Request code 0 with UpdateCurrent reuses a single pending intent and updates it in
            // place for every notification.
            PendingIntent resultPendingIntent = PendingIntent.GetActivity(Android.App.Application.Context,
                0, resultIntent, PendingIntentFlags.UpdateCurrent);
            Android.App.Notification notification = new global::Android.Support.V4.App.NotificationCompat.Builder(global::Android.App.Application.Context)
                .SetContentTitle(titulo)
                .SetContentText(descripcion)
                .SetContentIntent(resultPendingIntent)
                .SetSmallIcon(Resource.Drawable.icon2)
                .Build();

            // Plain assignment replaces any flags the builder set. AutoCancel dismisses the
            // notification when tapped.
            notification.Flags = NotificationFlags.AutoCancel;

            NotificationManager notificationManager = Android.App.Application.Context.GetSystemService(Context.NotificationService) as NotificationManager;
            // Fixed id 0 means each new push replaces the previous notification rather than adding
            // another.
            notificationManager.Notify(0, notification);
        }

        /// <summary>
        /// Registration and delivery errors are ignored.
        /// </summary>
        private void Push_OnNotificationError(object source, Plugin.PushNotification.Abstractions.PushNotificationErrorEventArgs e)
        {
        }
    }
}
