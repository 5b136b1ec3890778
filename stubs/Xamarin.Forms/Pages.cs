// Stand-in for Xamarin.Forms (not the real library): Application, pages, alerts, Device, DependencyService and the
// assembly attributes. The platform (Forms.Init / FormsAppCompatActivity in the Android stand-in) shows the pages.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public class Application : Element
    {
        Page mainPage;

        public Application()
        {
            Current = this;
        }

        public static Application Current { get; set; }

        // The platform follows PropertyChanged("MainPage") to show the new page
        public Page MainPage
        {
            get { return mainPage; }
            set
            {
                // A null MainPage is accepted in this stub and just detaches the old page, whereas
                // Xamarin.Forms throws ArgumentNullException for null.
                if (mainPage == value)
                {
                    return;
                }
                Layout.Adopt(this, mainPage, value);
                mainPage = value;
                OnPropertyChanged();
            }
        }

        public override IReadOnlyList<Element> LogicalChildren => Layout.One(mainPage);
    }

    public class Page : VisualElement
    {
        bool hasAppeared;

        public string Title { get; set; }
        public Thickness Padding { get; set; }

        public event EventHandler Appearing;
        public event EventHandler Disappearing;

        public Task DisplayAlert(string title, string message, string cancel)
        {
            return AlertRequest.Add(this, title, message, null, cancel);
        }

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            return AlertRequest.Add(this, title, message, accept, cancel);
        }

        // Called by the platform when the page is shown / hidden
        public void SendAppearing()
        {
            // There is no virtual OnAppearing to override in this stub, unlike Xamarin.Forms,
            // which calls OnAppearing before raising the Appearing event.
            if (!hasAppeared)
            {
                hasAppeared = true;
                Appearing?.Invoke(this, EventArgs.Empty);
            }
        }

        public void SendDisappearing()
        {
            if (hasAppeared)
            {
                hasAppeared = false;
                Disappearing?.Invoke(this, EventArgs.Empty);
            }
        }

        // Called by the platform for the hardware back button; false lets the platform close the app
        public bool SendBackButtonPressed()
        {
            return OnBackButtonPressed();
        }

        protected virtual bool OnBackButtonPressed()
        {
            return false;
        }
    }

    public class ContentPage : Page
    {
        View content;

        public View Content
        {
            get { return content; }
            set
            {
                Layout.Adopt(this, content, value);
                content = value;
            }
        }

        public override IReadOnlyList<Element> LogicalChildren => Layout.One(content);
    }

    public class MasterDetailPage : Page
    {
        Page master;
        Page detail;

        public bool IsPresented { get; set; }

        public Page Master
        {
            get { return master; }
            set
            {
                Layout.Adopt(this, master, value);
                master = value;
            }
        }

        public Page Detail
        {
            get { return detail; }
            set
            {
                Layout.Adopt(this, detail, value);
                detail = value;
            }
        }

        public override IReadOnlyList<Element> LogicalChildren
        {
            get
            {
                List<Element> list = new List<Element>();
                if (master != null)
                {
                    list.Add(master);
                }
                if (detail != null)
                {
                    list.Add(detail);
                }
                return list;
            }
        }
    }

    public static class Device
    {
        public const string Android = "Android";

        public static string RuntimePlatform => PlatformServices.RuntimePlatform;

        public static void OpenUri(Uri uri)
        {
            (PlatformServices.OpenUriAction ?? throw new InvalidOperationException("Forms.Init has not set Device.OpenUri"))(uri);
        }

        public static void BeginInvokeOnMainThread(Action action)
        {
            (MainThread.Current ?? throw new InvalidOperationException("Forms.Init has not installed the main thread")).Post(_ => action(), null);
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementorType)
        {
            Implementor = implementorType;
        }

        public Type Implementor { get; }
    }

    public static class DependencyService
    {
        static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        // The type registered with [assembly: Dependency] in a loaded assembly that implements T; one instance per type
        public static T Get<T>() where T : class
        {
            // Every call returns the one shared instance for its implementing type; Xamarin.Forms
            // also offers DependencyFetchTarget.NewInstance for a fresh object and a Register<T>
            // method, neither of which exists in this stub.
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (DependencyAttribute attribute in assembly.GetCustomAttributes(typeof(DependencyAttribute), false))
                {
                    if (typeof(T).IsAssignableFrom(attribute.Implementor))
                    {
                        lock (instances)
                        {
                            if (!instances.TryGetValue(attribute.Implementor, out object instance))
                            {
                                instance = Activator.CreateInstance(attribute.Implementor, true);
                                instances[attribute.Implementor] = instance;
                            }
                            return (T)instance;
                        }
                    }
                }
            }
            return null;
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : Attribute
    {
        public ExportRendererAttribute(Type target, Type handler)
        {
            Target = target;
            Handler = handler;
        }

        // the element type
        public Type Target { get; }
        // the renderer type
        public Type Handler { get; }
    }
}
