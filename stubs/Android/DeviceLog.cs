// Stand-in for the Android OS's visible effects (not part of the real Mono.Android): what the OS did for the app
// (started activities, posted notifications, toasts, permission requests, a finished activity, a killed process),
// recorded in order for the Device program to print and for tests to read. Nothing really exits.
using System.Collections.Generic;
using Android.Content;

namespace Android.Runtime
{
    public sealed class DeviceRecord
    {
        internal DeviceRecord(string kind, string text, string title = null, int id = 0, Intent intent = null)
        {
            Kind = kind;
            Text = text;
            Title = title;
            Id = id;
            Intent = intent;
        }

        // "activity", "notification", "toast", "permission", "finished" or "killed"
        public string Kind { get; }
        public string Text { get; }
        public string Title { get; }
        public int Id { get; }
        public Intent Intent { get; }

        public override string ToString()
        {
            switch (Kind)
            {
                case "activity": return "activity started: " + Intent;
                case "notification": return "notification posted: id=" + Id + " title=\"" + Title + "\" text=\"" + Text + "\"";
                case "toast": return "toast: \"" + Text + "\"";
                case "permission": return "permission requested and granted: " + Text;
                case "finished": return "activity finished: " + Text;
                default: return "process killed";
            }
        }
    }

    public static class DeviceLog
    {
        private static readonly List<DeviceRecord> records = new List<DeviceRecord>();
        internal static readonly HashSet<string> Granted = new HashSet<string>();

        public static IReadOnlyList<DeviceRecord> Records
        {
            get { lock (records) return records.ToArray(); }
        }

        public static bool ProcessKilled { get; private set; }

        internal static void Add(DeviceRecord record)
        {
            lock (records)
            {
                records.Add(record);
                if (record.Kind == "killed")
                    ProcessKilled = true;
            }
        }

        // A fresh device (for tests that start the app more than once in one process).
        public static void Reset()
        {
            lock (records)
            {
                records.Clear();
                Granted.Clear();
                ProcessKilled = false;
            }
        }
    }
}
