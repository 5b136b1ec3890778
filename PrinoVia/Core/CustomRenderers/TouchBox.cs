/*
 * A transparent Button with no visible text that raises its Clicked as Click and can be laid over
 * other views as a tap area; OnPressed and OnReleased switch a half-transparent white tint on and
 * off.
 */
using System;
using Xamarin.Forms;

namespace PrinoVia.Core.CustomRenderers
{ 
	public class TouchBox : Button
	{
		public TouchBox()
		{
			BackgroundColor = Color.Transparent;
			TextColor = Color.Transparent;
			HorizontalOptions = LayoutOptions.Fill;
			VerticalOptions = LayoutOptions.Fill;
			MinimumHeightRequest = 0;
			MinimumWidthRequest = 0;

			Clicked += (e,s)=>
			{
				Click?.Invoke(this, new EventArgs());
			};
		}

		public event EventHandler Click;

		public virtual void onClicked()
		{
			Click?.Invoke(this, new EventArgs());
		}

		public virtual void OnPressed()
		{
			BackgroundColor = Color.FromRgba(255,255,255,125);
		}

		public virtual void OnReleased()
		{
            BackgroundColor = Color.Transparent;
		}
	}
}
