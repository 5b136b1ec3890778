// Stand-in for Xamarin.Forms.Platform.Android (not the real library): Forms.Init, FormsAppCompatActivity and the
// renderer bases PrinoVia's head uses. The activity shows the app's MainPage (raising Appearing) and follows later
// pages; renderers registered with [assembly: ExportRenderer] are made for an element when it is first touched and
// kept; a tap goes through the renderer's native control (Touch down, then up) or, without one, to SendClicked.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static global::Android.Content.Context Context { get; private set; }

        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            Context = activity;
            MainThread.Install();
            PlatformServices.RuntimePlatform = Device.Android;
            PlatformServices.OpenUriAction = uri =>
            {
                var intent = new global::Android.Content.Intent(global::Android.Content.Intent.ActionView, global::Android.Net.Uri.Parse(uri.AbsoluteUri));
                intent.SetFlags(global::Android.Content.ActivityFlags.NewTask);
                activity.StartActivity(intent);
            };
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        private Application application;
        private Page shownPage;
        private readonly ConditionalWeakTable<Element, IRenderer> renderers = new ConditionalWeakTable<Element, IRenderer>();

        /// <summary>
        /// These are only stored. Nothing here inflates the tab or toolbar layouts they name, as
        /// the Xamarin.Forms activity does.
        /// </summary>
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        protected override void OnCreate(global::Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        protected void LoadApplication(Application application)
        {
            this.application = application;
            application.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    Show(application.MainPage);
            };
            Show(application.MainPage);
        }

        private void Show(Page page)
        {
            shownPage?.SendDisappearing();
            shownPage = page;
            page?.SendAppearing();
        }

        public override void OnBackPressed()
        {
            if (application?.MainPage == null || !application.MainPage.SendBackButtonPressed())
                base.OnBackPressed();
        }

        // What the touch screen does for a finger's tap on a shown element.
        public void Tap(VisualElement element)
        {
            global::Android.Views.View control = GetRenderer(element)?.NativeControl;
            if (control != null && control.DispatchTouchEvent(new global::Android.Views.MotionEvent(global::Android.Views.MotionEventActions.Down, 0, 0)))
                control.DispatchTouchEvent(new global::Android.Views.MotionEvent(global::Android.Views.MotionEventActions.Up, 0, 0));
            else
                (element as Button)?.SendClicked();
        }

        private IRenderer GetRenderer(Element element)
        {
            if (renderers.TryGetValue(element, out IRenderer renderer))
                return renderer;
            // An element whose type and base types have no ExportRenderer registration gets a null
            // renderer here, unlike Xamarin.Forms, which has default renderers for its built-in
            // views.
            List<ExportRendererAttribute> registered = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => a.GetCustomAttributes(typeof(ExportRendererAttribute), false).Cast<ExportRendererAttribute>()).ToList();
            for (Type type = element.GetType(); type != null && renderer == null; type = type.BaseType)
            {
                ExportRendererAttribute registration = registered.FirstOrDefault(r => r.Target == type);
                if (registration != null)
                {
                    renderer = (IRenderer)Activator.CreateInstance(registration.Handler);
                    renderer.SetElement((VisualElement)element);
                }
            }
            renderers.Add(element, renderer);
            return renderer;
        }
    }

    internal interface IRenderer
    {
        global::Android.Views.View NativeControl { get; }
        void SetElement(VisualElement element);
    }

    public class ViewRenderer<TView, TNativeView> : global::Android.Views.View, IRenderer
        where TView : View where TNativeView : global::Android.Views.View
    {
        private TView element;

        protected ViewRenderer() : base(Forms.Context)
        {
        }

        public TNativeView Control { get; private set; }

        global::Android.Views.View IRenderer.NativeControl => Control;

        protected void SetNativeControl(TNativeView control)
        {
            // This only stores the control. Xamarin.Forms' ViewRenderer also adds it to its own
            // view as a child.
            Control = control;
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
        }

        void IRenderer.SetElement(VisualElement newElement)
        {
            TView oldElement = element;
            element = (TView)newElement;
            OnElementChanged(new ElementChangedEventArgs<TView>(oldElement, element));
        }
    }

    public class ButtonRenderer : ViewRenderer<Button, global::Android.Widget.Button>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            if (Control == null)
                SetNativeControl(new global::Android.Widget.Button(Context));
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }
}
