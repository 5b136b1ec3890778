// Stand-in for Xamarin.Forms (not the real library): the controls the app uses. Properties keep their values;
// Entry/Editor raise TextChanged when Text changes; Button.SendClicked raises Clicked (the platform calls it).
using System;
using System.Collections.Generic;

namespace Xamarin.Forms
{
    public class Label : View
    {
        public string Text { get; set; }
        public Color TextColor { get; set; }
        public double FontSize { get; set; } = 14;
        public FontAttributes FontAttributes { get; set; }
        public string FontFamily { get; set; }
        public TextAlignment HorizontalTextAlignment { get; set; }
        public TextAlignment VerticalTextAlignment { get; set; }
        public LineBreakMode LineBreakMode { get; set; } = LineBreakMode.WordWrap;
    }

    public class Button : View
    {
        public string Text { get; set; }
        public Color TextColor { get; set; }
        public double FontSize { get; set; } = 14;

        public event EventHandler Clicked;

        // Called by the platform when the user taps the button; a disabled button does nothing
        public void SendClicked()
        {
            if (IsEnabled)
            {
                Clicked?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string oldTextValue, string newTextValue)
        {
            OldTextValue = oldTextValue;
            NewTextValue = newTextValue;
        }

        public string OldTextValue { get; }
        public string NewTextValue { get; }
    }

    public class InputView : View
    {
        string text;

        public string Text
        {
            get { return text; }
            set
            {
                if (text == value)
                {
                    return;
                }
                string old = text;
                text = value;
                TextChanged?.Invoke(this, new TextChangedEventArgs(old, value));
            }
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;
    }

    public class Entry : InputView
    {
        public string Placeholder { get; set; }
        public bool IsPassword { get; set; }
        public Color TextColor { get; set; }
        public Color PlaceholderColor { get; set; }
    }

    public class Editor : InputView
    {
    }

    public class Picker : View
    {
        public string Title { get; set; }
        public IList<string> Items { get; } = new List<string>();
        /// <summary>
        /// Any integer is kept as set. Xamarin.Forms clamps SelectedIndex to -1 through Items.Count
        /// - 1 and raises SelectedIndexChanged, an event this class lacks.
        /// </summary>
        public int SelectedIndex { get; set; } = -1;
    }

    public class Switch : View
    {
        /// <summary>
        /// Setting IsToggled raises no event here; Xamarin.Forms raises Toggled.
        /// </summary>
        public bool IsToggled { get; set; }
    }

    public class ActivityIndicator : View
    {
        public bool IsRunning { get; set; }
        public Color Color { get; set; }
    }

    public class BoxView : View
    {
        public Color Color { get; set; }
    }

    public abstract class ImageSource : Element
    {
        public static ImageSource FromFile(string file)
        {
            return new FileImageSource { File = file };
        }

        /// <summary>
        /// A relative Uri is accepted here, where Xamarin.Forms throws ArgumentException.
        /// </summary>
        public static ImageSource FromUri(Uri uri)
        {
            return new UriImageSource { Uri = uri };
        }
    }

    public sealed class FileImageSource : ImageSource
    {
        public string File { get; set; }
    }

    public sealed class UriImageSource : ImageSource
    {
        public Uri Uri { get; set; }
    }

    public class Image : View
    {
        public ImageSource Source { get; set; }
        public Aspect Aspect { get; set; }
    }

    public abstract class WebViewSource : BindableObject
    {
    }

    public class UrlWebViewSource : WebViewSource
    {
        public string Url { get; set; }
    }

    public class WebView : View
    {
        public WebViewSource Source { get; set; }
    }
}
