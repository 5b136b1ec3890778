// Stand-in for Xamarin.Forms (not the real library): the element bases. Properties keep their values,
// events are raised; there is no layout pass, so Width and Height stay -1.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public sealed class BindableProperty
    {
        BindableProperty(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode)
        {
            PropertyName = propertyName;
            ReturnType = returnType;
            DeclaringType = declaringType;
            DefaultValue = defaultValue ?? (returnType.IsValueType ? Activator.CreateInstance(returnType) : null);
            DefaultBindingMode = defaultBindingMode;
        }

        public string PropertyName { get; }
        public Type ReturnType { get; }
        public Type DeclaringType { get; }
        public object DefaultValue { get; }
        public BindingMode DefaultBindingMode { get; }

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null, BindingMode defaultBindingMode = BindingMode.OneWay)
        {
            return new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode);
        }
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        readonly Dictionary<BindableProperty, object> values = new Dictionary<BindableProperty, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        public object GetValue(BindableProperty property)
        {
            return values.TryGetValue(property, out object value) ? value : property.DefaultValue;
        }

        public void SetValue(BindableProperty property, object value)
        {
            values[property] = value;
            // Raises PropertyChanged on every call, even when the new value equals the stored one,
            // whereas Xamarin.Forms raises it only when the value actually changes.
            OnPropertyChanged(property.PropertyName);
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public abstract class Element : BindableObject
    {
        // x:Name -> object, kept on the root of a XAML file by the XAML loader
        internal Dictionary<string, object> NameScope;

        public Element Parent { get; set; }
        public string StyleId { get; set; }

        // Hook for the platform: the children in order (Content, Children, Master then Detail)
        public virtual IReadOnlyList<Element> LogicalChildren => Array.Empty<Element>();
    }

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name)
        {
            Element e = element;
            while (e != null && e.NameScope == null)
            {
                e = e.Parent;
            }
            return e != null && e.NameScope.TryGetValue(name, out object found) ? (T)found : default(T);
        }
    }

    public class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused)
        {
            VisualElement = visualElement;
            IsFocused = isFocused;
        }

        public VisualElement VisualElement { get; }
        public bool IsFocused { get; }
    }

    public class VisualElement : Element
    {
        /// <summary>
        /// These are plain auto-properties in this stub, so setting them raises no PropertyChanged;
        /// in Xamarin.Forms they are bindable properties and each change is announced.
        /// </summary>
        public bool IsVisible { get; set; } = true;
        public bool IsEnabled { get; set; } = true;
        public double Opacity { get; set; } = 1;
        public Color BackgroundColor { get; set; }
        public double HeightRequest { get; set; } = -1;
        public double WidthRequest { get; set; } = -1;
        public double MinimumHeightRequest { get; set; } = -1;
        public double MinimumWidthRequest { get; set; } = -1;
        public double TranslationX { get; set; }
        public double TranslationY { get; set; }
        public double Width => -1;
        public double Height => -1;
        public bool IsFocused { get; private set; }

        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;

        // Called by the platform when the user puts the cursor in (or takes it out of) the element
        public bool Focus()
        {
            // Marks the element focused and raises Focused itself, then returns true in every
            // case; Xamarin.Forms instead asks the platform renderer to take focus and can return
            // false.
            if (!IsFocused)
            {
                IsFocused = true;
                Focused?.Invoke(this, new FocusEventArgs(this, true));
            }
            return true;
        }

        public void Unfocus()
        {
            if (IsFocused)
            {
                IsFocused = false;
                Unfocused?.Invoke(this, new FocusEventArgs(this, false));
            }
        }
    }

    public class View : VisualElement
    {
        public LayoutOptions HorizontalOptions { get; set; } = LayoutOptions.Fill;
        public LayoutOptions VerticalOptions { get; set; } = LayoutOptions.Fill;
        public Thickness Margin { get; set; }
    }

    public static class ViewExtensions
    {
        // No drawing: the element reaches the end position after `length` milliseconds.
        public static async Task<bool> TranslateTo(this VisualElement view, double x, double y, uint length = 250)
        {
            await Task.Delay((int)length);
            view.TranslationX = x;
            view.TranslationY = y;
            return false;
        }
    }
}
