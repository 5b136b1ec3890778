// Stand-in for the Android phone (not a real device): does Android's part and no more. Start creates MainActivity
// and calls its OnCreate as Android does on a fresh launch; each action is what the user's finger or keyboard
// does, after which the main thread runs until idle. Screen() is the shown page as text, TakeOsLog() what the OS
// recorded since the last call. Used by Program (standard input) and by the tests; call it from one thread.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Android.Runtime;
using PrinoVia.Core.CustomRenderers;
using PrinoVia.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Device
{
    public class DeviceCommandException : Exception
    {
        public DeviceCommandException(string message) : base(message)
        {
        }
    }

    public sealed class Phone
    {
        public static readonly TimeSpan IdleTimeout = TimeSpan.FromSeconds(30);

        private MainActivity activity;
        private int recordsTaken;

        // An exception the app did not catch: on Android the app stops.
        public Exception Crash { get; private set; }

        // False when the main thread was still busy at the end of the time-out.
        public bool Idle { get; private set; }

        public bool Closed => Crash != null || DeviceLog.ProcessKilled || activity == null || activity.IsFinishing;

        // A launch from the home screen, on a device whose earlier records are cleared.
        public void Start()
        {
            DeviceLog.Reset();
            foreach (AlertRequest alert in AlertRequest.Pending)
                alert.Answer(false); // the dialogs of an earlier run went with its process
            recordsTaken = 0;
            Crash = null;
            activity = new MainActivity();
            Act(() => activity.PerformCreate(new Android.OS.Bundle()));
        }

        public void Tap(string target)
        {
            VisualElement element = Find(target, e => e is Button, "tap target");
            Act(() => activity.Tap(element));
        }

        // Focus, select all and delete, one keystroke per character, leave the field.
        public void Type(string entry, string text)
        {
            InputView input = (InputView)Find(entry, e => e is InputView, "entry");
            Act(() => input.Focus());
            if (!string.IsNullOrEmpty(input.Text))
                Act(() => input.Text = "");
            foreach (char key in text)
                Act(() => input.Text = (input.Text ?? "") + key);
            Act(() => input.Unfocus());
        }

        public void Pick(string picker, string item)
        {
            Picker view = (Picker)Find(picker, e => e is Picker, "picker");
            int index = view.Items.IndexOf(item);
            if (index < 0 && (!int.TryParse(item, out index) || index < 0 || index >= view.Items.Count))
                throw new DeviceCommandException("the picker has no item \"" + item + "\"");
            Act(() => view.SelectedIndex = index);
        }

        // The hardware back button; an open alert is a cancelable dialog, so back cancels it.
        public void Back()
        {
            EnsureOpen();
            AlertRequest alert = AlertRequest.Pending.LastOrDefault();
            Act(() =>
            {
                if (alert != null)
                    alert.Answer(false);
                else
                    activity.OnBackPressed();
            });
        }

        public void Answer(string button)
        {
            EnsureOpen();
            AlertRequest alert = AlertRequest.Pending.LastOrDefault();
            if (alert == null)
                throw new DeviceCommandException("no alert is open");
            if (string.Equals(button, alert.Accept, StringComparison.OrdinalIgnoreCase))
                Act(() => alert.Answer(true));
            else if (string.Equals(button, alert.Cancel, StringComparison.OrdinalIgnoreCase))
                Act(() => alert.Answer(false));
            else
                throw new DeviceCommandException("the alert has no button \"" + button + "\"");
        }

        public string Screen()
        {
            if (Crash != null)
                return "FATAL EXCEPTION: main (the app has stopped)\n" + Crash;
            if (Closed)
                return "(the app is closed)";
            var lines = Read().Lines;
            AlertRequest alert = AlertRequest.Pending.LastOrDefault();
            if (alert != null)
                lines.Add("  alert: \"" + alert.Title + "\" \"" + alert.Message + "\""
                    + (alert.Accept != null ? " [" + alert.Accept + "]" : "") + " [" + alert.Cancel + "]");
            if (!Idle)
                lines.Add("  (the app is still busy after " + IdleTimeout.TotalSeconds + " s)");
            return string.Join("\n", lines);
        }

        public string TakeOsLog()
        {
            IReadOnlyList<DeviceRecord> records = DeviceLog.Records;
            var lines = new List<string>();
            for (; recordsTaken < records.Count; recordsTaken++)
                lines.Add("  device: " + records[recordsTaken]);
            return string.Join("\n", lines);
        }

        private void EnsureOpen()
        {
            if (Closed)
                throw new DeviceCommandException("the app is closed");
        }

        private void Act(Action action)
        {
            if (Crash != null)
                return;
            try
            {
                action();
                Idle = Settle();
            }
            catch (Exception e)
            {
                Crash = e;
            }
        }

        // Runs the main thread until idle; while the page shows a running activity indicator and no alert, the app
        // is still at work (a download, a call whose task nobody awaits), so the phone waits for it as a user would.
        private static bool Settle()
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (MainThread.Current.RunUntilIdle(IdleTimeout - clock.Elapsed))
            {
                if (AlertRequest.Pending.Count > 0 || !Read().Spinning)
                    return true;
                if (clock.Elapsed >= IdleTimeout)
                    return false;
                Thread.Sleep(50);
            }
            return false;
        }

        // The shown page: lines of text and the numbered elements the user can act on.
        private sealed class Page
        {
            public readonly List<string> Lines = new List<string>();
            public readonly List<(VisualElement element, string name)> Targets = new List<(VisualElement, string)>();
            public bool Spinning;
        }

        private static Page Read()
        {
            var page = new Page();
            Xamarin.Forms.Page shown = Application.Current?.MainPage;
            if (shown != null)
            {
                page.Lines.Add("== " + (string.IsNullOrEmpty(shown.Title) ? shown.GetType().Name : shown.Title) + " (" + shown.GetType().FullName + ") ==");
                Walk(shown, page);
            }
            return page;
        }

        private static void Walk(Element element, Page page)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            switch (element)
            {
                case MasterDetailPage masterDetail:
                    if (masterDetail.IsPresented && masterDetail.Master != null)
                        Walk(masterDetail.Master, page);
                    if (masterDetail.Detail != null)
                        Walk(masterDetail.Detail, page);
                    return;
                case Label label:
                    if (!string.IsNullOrWhiteSpace(label.Text))
                        page.Lines.Add("  " + label.Text);
                    break;
                case TouchBox touchBox:
                    AddTarget(page, touchBox, touchBox.StyleId ?? TextsOf(touchBox.Parent, touchBox) ?? touchBox.Text ?? "touch box", "");
                    break;
                case Button button:
                    AddTarget(page, button, button.Text ?? button.StyleId ?? "button", "button ");
                    break;
                case Entry entry:
                    string text = entry.IsPassword ? new string('*', (entry.Text ?? "").Length) : entry.Text;
                    AddTarget(page, entry, entry.StyleId ?? entry.Placeholder ?? "entry",
                        "entry ", ": \"" + text + "\"" + (string.IsNullOrEmpty(entry.Text) && entry.Placeholder != null ? " (" + entry.Placeholder + ")" : ""));
                    break;
                case Editor editor:
                    AddTarget(page, editor, editor.StyleId ?? "editor", "editor ", ": \"" + editor.Text + "\"");
                    break;
                case Picker picker:
                    AddTarget(page, picker, picker.StyleId ?? picker.Title ?? "picker", "picker ",
                        (picker.Title != null ? " \"" + picker.Title + "\"" : "") + ": "
                        + string.Join(" | ", picker.Items.Select((item, i) => i == picker.SelectedIndex ? "<" + i + " " + item + ">" : i + " " + item)));
                    break;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                        page.Lines.Add("  (busy)");
                    page.Spinning |= indicator.IsRunning;
                    break;
                case WebView webView:
                    if (webView.Source is UrlWebViewSource source)
                        page.Lines.Add("  web page: " + source.Url);
                    break;
            }
            foreach (Element child in element.LogicalChildren)
                Walk(child, page);
        }

        private static void AddTarget(Page page, VisualElement element, string name, string kind, string detail = "")
        {
            if (!element.IsEnabled)
            {
                page.Lines.Add("  [-] " + kind + name + detail + " (disabled)");
                return;
            }
            page.Targets.Add((element, name));
            page.Lines.Add("  [" + page.Targets.Count + "] " + kind + name + detail);
        }

        // What the user sees on a touch box: the visible label texts of its container, else its icons' file names.
        private static string TextsOf(Element container, Element except)
        {
            var texts = new List<string>();
            var icons = new List<string>();
            void Collect(Element e)
            {
                if (e == except || e is VisualElement v && !v.IsVisible)
                    return;
                if (e is Label label && !string.IsNullOrWhiteSpace(label.Text))
                    texts.Add(label.Text.Trim());
                if (e is Image image && image.Source is FileImageSource file)
                    icons.Add(file.File);
                foreach (Element child in e.LogicalChildren)
                    Collect(child);
            }
            if (container != null)
                Collect(container);
            return texts.Count > 0 ? string.Join(" ", texts) : icons.Count > 0 ? string.Join(" ", icons) : null;
        }

        // A shown element by the number printed, its x:Name, its text, or a part of its text.
        private VisualElement Find(string key, Func<VisualElement, bool> kind, string what)
        {
            EnsureOpen();
            if (AlertRequest.Pending.Count > 0)
                throw new DeviceCommandException("an alert is open: answer it first");
            List<(VisualElement element, string name)> targets = Read().Targets;
            var candidates = int.TryParse(key, out int number)
                ? targets.Where((t, i) => i == number - 1).ToList()
                : targets.Where(t => t.element.StyleId == key).Concat(targets.Where(t => string.Equals(t.name, key, StringComparison.OrdinalIgnoreCase)))
                    .Concat(targets.Where(t => t.name.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
            VisualElement found = candidates.Select(t => t.element).FirstOrDefault(kind);
            return found ?? throw new DeviceCommandException("no " + what + " \"" + key + "\" on the screen");
        }
    }
}
