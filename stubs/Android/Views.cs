// Stand-in for Mono.Android's Android.Views, Android.Widget, Android.Graphics and Android.Webkit (not the real
// library): the members PrinoVia calls. No drawing and no layout (bounds stay 0); DispatchTouchEvent raises Touch;
// Toast.Show records the toast; MimeTypeMap knows the extensions of the class materials.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public int Left => 0;
        public int Top => 0;
        public int Right => 0;
        public int Bottom => 0;

        public event EventHandler<TouchEventArgs> Touch;

        /// <summary>
        /// With no Touch handler this returns false. Android instead falls back to onTouchEvent,
        /// which consumes the event for a clickable view such as a button, and it skips the
        /// listener on a disabled view.
        /// </summary>
        public bool DispatchTouchEvent(MotionEvent e)
        {
            var args = new TouchEventArgs(true, e);
            Touch?.Invoke(this, args);
            return Touch != null && args.Handled;
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }
    }

    public class MotionEvent : Java.Lang.Object
    {
        private readonly float x;
        private readonly float y;

        /// <summary>
        /// Android's MotionEvent has no public constructor; events come from MotionEvent.obtain.
        /// </summary>
        public MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            this.x = x;
            this.y = y;
        }

        public MotionEventActions Action { get; }

        public float GetX()
        {
            return x;
        }

        public float GetY()
        {
            return y;
        }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3
    }
}

namespace Android.Widget
{
    public class Button : Android.Views.View
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public class CompoundButton : Button
    {
        public CompoundButton(Context context) : base(context)
        {
        }

#pragma warning disable CS0067 // nothing on this device toggles a check box
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
#pragma warning restore CS0067

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context)
        {
        }
    }

    public enum ToastLength
    {
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        private readonly string text;

        private Toast(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// The context and duration are ignored, since nothing is shown on a screen.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(text);
        }

        public void Show()
        {
            DeviceLog.Add(new DeviceRecord("toast", text));
        }
    }
}

namespace Android.Graphics
{
    public class Rect : Java.Lang.Object
    {
        private readonly int left, top, right, bottom;

        public Rect()
        {
        }

        public Rect(int left, int top, int right, int bottom)
        {
            this.left = left;
            this.top = top;
            this.right = right;
            this.bottom = bottom;
        }

        public bool Contains(int x, int y)
        {
            return left < right && top < bottom && x >= left && x < right && y >= top && y < bottom;
        }
    }
}

namespace Android.Webkit
{
    public class MimeTypeMap : Java.Lang.Object
    {
        /// <summary>
        /// An extension missing from this table, such as html, gives null here, while Android's own
        /// table maps it.
        /// </summary>
        private static readonly Dictionary<string, string> types = new Dictionary<string, string>
        {
            { "pdf", "application/pdf" },
            { "doc", "application/msword" },
            { "docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" },
            { "xls", "application/vnd.ms-excel" },
            { "xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" },
            { "ppt", "application/vnd.ms-powerpoint" },
            { "pptx", "application/vnd.openxmlformats-officedocument.presentationml.presentation" },
            { "txt", "text/plain" },
            { "rtf", "application/rtf" },
            { "jpg", "image/jpeg" },
            { "jpeg", "image/jpeg" },
            { "png", "image/png" },
            { "gif", "image/gif" },
            { "mp3", "audio/mpeg" },
            { "mp4", "video/mp4" },
            { "zip", "application/zip" }
        };

        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        public string GetMimeTypeFromExtension(string extension)
        {
            return extension != null && types.TryGetValue(extension, out string type) ? type : null;
        }

        public bool HasMimeType(string mimeType)
        {
            return mimeType != null && types.ContainsValue(mimeType);
        }
    }
}
