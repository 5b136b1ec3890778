/*
 * Android renderer that backs the shared CheckBox element with a native CheckBox, creating it
 * once, and forwards each native check change to the element's OnChecked.
 */
using PrinoVia.Core.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;
using AButton = Android.Widget.Button;
[assembly: ExportRenderer(typeof(PrinoVia.Core.CustomRenderers.CheckBox), typeof(PrinoVia.Droid.Core.droidCustomRenders.CheckBoxRenderer))]

namespace PrinoVia.Droid.Core.droidCustomRenders
{
    public class CheckBoxRenderer : ViewRenderer<CheckBox, Android.Widget.CheckBox>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<CheckBox> e)
        {
            base.OnElementChanged(e);
            if (Control == null)
            {
                SetNativeControl(new Android.Widget.CheckBox(Context));
            }

            // The handler captures e, so it reports to the element that was new when this call
            // ran.
            Control.CheckedChange += (sender, args) =>
            {
                e.NewElement.OnChecked(args.IsChecked);
            };
        }
    }
}
