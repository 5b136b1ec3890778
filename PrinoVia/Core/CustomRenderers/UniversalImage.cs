/*
 * An Image whose string property UniversalSource also sets Source, by taking the file name after
 * the last slash or backslash and loading the path that CommonFunctions.OnPlatform returns.
 */
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace PrinoVia.Core.CustomRenderers
{
    public class UniversalImage: Image
    {
        public static readonly BindableProperty sourceProperty = BindableProperty.Create("UniversalSource", typeof(string), typeof(UniversalImage), defaultBindingMode: BindingMode.OneWay);
        public string UniversalSource
        {
            get { return GetValue(sourceProperty) as string; }
            set {
                SetValue(sourceProperty,value);
                if (value != null && value!="")
                {
                    // Matching right to left on the value plus ";" captures the text after the
                    // last separator, so "img/icons/logo.png" gives "logo.png"; a value without a
                    // separator does not match and leaves Source as it was.
                    var match = Regex.Match(UniversalSource + ";", @"(\\|/)(.*?);", RegexOptions.RightToLeft);
                    if(match.Success){
                        string fileName = (string)CommonFunctions.OnPlatform(match.Groups[2].Value, UniversalSource, UniversalSource);
                        Source = ImageSource.FromFile(fileName);
                    }
                }
            }
        }
    }
}
