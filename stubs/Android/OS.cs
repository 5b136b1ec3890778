// Stand-in for Mono.Android's Android.OS (not the real library): the members PrinoVia calls. Build gives fixed
// device values; external storage is the folder named by ANDROID_EXTERNAL_STORAGE, else a per-user folder;
// AsyncTask runs RunInBackground on a worker thread; KillProcess of the own process is recorded, nothing exits.
using System.Threading.Tasks;
using Android.Runtime;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }

    public enum BuildVersionCodes
    {
        Q = 29
    }

    public static class Build
    {
        public static string Serial => "0B191JEC217355";

        public static string Model => "Pixel 4a";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
        }
    }

    public abstract class AsyncTask<TParams, TProgress, TResult> : Java.Lang.Object
    {
        private Task<TResult> task;

        protected abstract TResult RunInBackground(params TParams[] @params);

        public AsyncTask<TParams, TProgress, TResult> Execute(params TParams[] @params)
        {
            task = Task.Run(() => RunInBackground(@params));
            return this;
        }

        public TResult GetResult()
        {
            return task.Result;
        }
    }

    public static class Environment
    {
        public static Java.IO.File ExternalStorageDirectory
        {
            get
            {
                string path = System.Environment.GetEnvironmentVariable("ANDROID_EXTERNAL_STORAGE");
                if (string.IsNullOrEmpty(path))
                    path = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "Android", "sdcard");
                System.IO.Directory.CreateDirectory(path);
                return new Java.IO.File(path);
            }
        }
    }

    public static class Process
    {
        public static int MyPid()
        {
            return System.Environment.ProcessId;
        }

        public static void KillProcess(int pid)
        {
            if (pid == MyPid())
                DeviceLog.Add(new DeviceRecord("killed", null));
        }
    }
}
