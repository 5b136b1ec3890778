/*
 * Android implementation of the shared ICommonFunctions service, registered with the Xamarin.Forms
 * DependencyService through the assembly attribute. DownloadFile first creates the target file in
 * the PCLStorage folder, then hands the URL and that file's path to AsyncDownloadTask and waits
 * for its boolean result, deleting the file if the download failed. LaunchFile works out a MIME
 * type from the path with fileExt and asks the system to open the file with a view intent. The
 * remaining members read device data, end the process, push a test notification through
 * MainActivity.current and request external storage write permission.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Support.V4.App;
using Android.Webkit;
using PrinoVia.Core;
using PCLStorage;
[assembly: Xamarin.Forms.Dependency(typeof(PrinoVia.Droid.Core.droidCommonFunctions))]

namespace PrinoVia.Droid.Core
{
    internal class droidCommonFunctions : ICommonFunctions
    {
        /// <summary>
        /// Returns true only when the background download reports success; otherwise the file
        /// created here is deleted, and an error while deleting is swallowed so the caller still
        /// gets false.
        /// </summary>
        public async Task<bool> DownloadFile(string fileUrl, string fileName, IFolder folder)
        {
            var task = new AsyncDownloadTask();

            // ReplaceExisting overwrites any earlier file of the same name instead of failing on
            // the collision.
            IFile file = await folder.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting);
            // Argument order matters: RunInBackground reads index 0 as the source URL and index 1
            // as the destination path.
            task.Execute(new string[] {fileUrl, file.Path});
            // GetResult blocks until the background work finishes, so it runs on a thread-pool
            // thread and the awaiting caller is not held up.
            bool result = await Task.Run(() => task.GetResult());

            if (result)
                return true;

            try
            {
                await file.DeleteAsync();
                return false;
            }
            catch
            {
                return false;
            }
        }

        public async Task<bool> LaunchFile(IFile file)
        {
            Java.IO.File lcFile = new Java.IO.File(file.Path);

            var mimeTypeMap = MimeTypeMap.Singleton;

            Android.Content.Intent intent = new Android.Content.Intent(Android.Content.Intent.ActionView);

            // For "/storage/docs/Report.PDF" fileExt yields "pdf", which is then looked up in the
            // platform MIME table.
            string mimeType = mimeTypeMap.GetMimeTypeFromExtension(fileExt(lcFile.Path));
            intent.SetDataAndType(Android.Net.Uri.FromFile(lcFile), mimeType);
            // NewTask is required because the activity is started from the application context
            // rather than from an activity.
            intent.SetFlags(Android.Content.ActivityFlags.NewTask);
            try
            {
                Android.App.Application.Context.StartActivity(intent);
                return true;
            }
            catch (Exception e)
            {
                // The exact type is compared, so only ActivityNotFoundException shows the long
                // toast; any other failure returns false silently.
                if (e.GetType() == typeof(Android.Content.ActivityNotFoundException))
                {
                    Android.Widget.Toast.MakeText(Android.App.Application.Context, "No se ha encontrado una aplicación compatible para abrir este documento.",
                        Android.Widget.ToastLength.Long).Show();
                }
                return false;
            }
        }

        private string fileExt(string url)
        {
            if (url.IndexOf("?") > -1)
            {
                url = url.Substring(0, url.IndexOf("?"));
            }
            // Returns null when no dot remains once the query has been removed.
            if (url.LastIndexOf(".") == -1)
            {
                return null;
            }
            else
            {
                string ext = url.Substring(url.LastIndexOf(".") + 1);
                if (ext.IndexOf("%") > -1)
                {
                    ext = ext.Substring(0, ext.IndexOf("%"));
                }
                if (ext.IndexOf("/") > -1)
                {
                    ext = ext.Substring(0, ext.IndexOf("/"));
                }
                return ext.ToLower();
            }
        }

        public string GetDeviceId()
        {
            return Build.Serial;
        }

        public string GetDeviceModel()
        {
            return Build.Model;
        }

        public bool NeedBackbutton()
        {
            return false;
        }

        public void CloseApp()
        {
            // Ends the current process at once, using its own process id, instead of finishing
            // activities.
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }

        public void CreateTestNotification()
        {
            try
            {
                // Does nothing when no MainActivity is current; any exception from the handler is
                // swallowed.
                var activity = MainActivity.current;
                if (activity == null) return;

                // Feeds a hand-built payload through the same handler that received push
                // notifications use, with this object as the sender.
                Dictionary<string, object> parameters = new Dictionary<string, object> {{"titulo","Test"},{"descripcion","Prueba desde Android"}};
                activity.Push_OnNotificationReceived(this, new Plugin.PushNotification.Abstractions.PushNotificationDataEventArgs(parameters));
            }
            catch (Exception) {}
        }

        public string GetSDPath()
        {
            return Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
        }

        public void GetSDPermission()
        {
            // The request is made only when write permission is missing and no rationale should be
            // shown; request code 0 is passed and every exception is ignored.
            bool showRationale, requestPermission, lacksWritePermission;
            int writePermissionCode;
            try
            {
                lacksWritePermission = (Application.Context.CheckSelfPermission(Android.Manifest.Permission.WriteExternalStorage) != Permission.Granted);
                showRationale = ActivityCompat.ShouldShowRequestPermissionRationale(Xamarin.Forms.Forms.Context as Activity, Android.Manifest.Permission.WriteExternalStorage);
                requestPermission = (lacksWritePermission && (!showRationale));
                writePermissionCode = 0;

                if (requestPermission)
                    ActivityCompat.RequestPermissions(Xamarin.Forms.Forms.Context as Activity, new string[] { Android.Manifest.Permission.WriteExternalStorage }, writePermissionCode);
            }
            catch (Exception) {}
        }
    }

    /// <summary>
    /// Runs the download off the UI thread with string arguments and a boolean result; it returns
    /// true only when WebClient.DownloadFile finishes without throwing, and false for a wrong
    /// argument count.
    /// </summary>
    internal class AsyncDownloadTask : AsyncTask<string, int, bool>
    {
        protected override bool RunInBackground(params string[] @params)
        {
            if (@params.Length != 2) return false;

            try
            {
                string srcfile = @params[0];
                string dstfile = @params[1];

                using (var webClient = new WebClient())
                {
                    webClient.DownloadFile(srcfile, dstfile);
                }
            }
            catch (Exception) {
                return false;
            }

            return true;
        }
    }
}
