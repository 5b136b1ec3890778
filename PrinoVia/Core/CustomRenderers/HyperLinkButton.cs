/*
 * A transparent Button with light grey text, styled as a hyperlink.
 */
using Xamarin.Forms;

namespace PrinoVia.Core.CustomRenderers
{
	public class HyperLinkButton : Button
	{
		public HyperLinkButton()
		{
            BackgroundColor = Color.Transparent;
            TextColor = Color.FromHex("#d3d3d3");
        }
	}
}
