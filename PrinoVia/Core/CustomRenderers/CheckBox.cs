/*
 * A Switch whose toggled state OnChecked sets from a bool.
 */
using Xamarin.Forms;

namespace PrinoVia.Core.CustomRenderers
{
    public class CheckBox : Switch
    {
        public virtual void OnChecked(bool value)
        {
            IsToggled = value;
        }
    }
}
