/*
 * Renders a TouchBox as an Android button and turns raw touch events into pressed, released and
 * clicked calls. Down records the button's bounds and sets isAccepting; leaving those bounds or a
 * cancel releases and clears it. A click fires only on an Up that arrives while still accepting.
 */
using System;
using Android.Graphics;
using PrinoVia.Core.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;
using AButton = Android.Widget.Button;
[assembly: ExportRenderer(typeof(TouchBox), typeof(PrinoVia.Droid.Core.droidCustomRenders.TouchBoxRenderer))]

namespace PrinoVia.Droid.Core.droidCustomRenders
{
    public class TouchBoxRenderer : ButtonRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            if (Control == null) return;
            var touchBox = e.NewElement as TouchBox;

            AButton button = Control;
            Rect rect= new Rect();
            var isAccepting = false;

            button.Touch += (sender, args) =>
            {
                if (args.Event.Action == Android.Views.MotionEventActions.Down)
                {
                    // The rect is in parent coordinates, so the Move check adds Left and Top to
                    // the button-relative touch point. With Left 100, Right 300, a touch at x 210
                    // maps to 310, which lies outside, so the box is released.
                    rect = new Rect(button.Left, button.Top, button.Right, button.Bottom);
                    touchBox.OnPressed();
                    isAccepting = true;
                }
                else if (args.Event.Action == Android.Views.MotionEventActions.Move
                         && !rect.Contains(button.Left + (int) args.Event.GetX(), button.Top + (int) args.Event.GetY()))
                {
                    // Releasing the touchbox when moved enough away from it
                    touchBox.OnReleased();
                    // Clearing the flag means a later Up does not produce a click.
                    isAccepting = false;
                }
                else if (args.Event.Action == Android.Views.MotionEventActions.Cancel)
                {
                    // No idea why the Touchbox doesn't call Released in this case,
                    // but this fixes some issues.
                    touchBox.OnReleased();
                    isAccepting = false;
                }
                else if (args.Event.Action == Android.Views.MotionEventActions.Up
                         && isAccepting)
                {
                    touchBox.OnReleased();
                    touchBox.onClicked();
                    isAccepting = false;
                }
            };
        }
    }
}
