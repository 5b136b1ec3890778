/*
 * Fills device details on construction: the OS label, plus the device id and model from the
 * platform implementation of ICommonFunctions, resolved through DependencyService.
 */
using Xamarin.Forms;

namespace PrinoVia.Core
{
    public class NotificationTokenClass
    {
        public string token { get; set; } = "";
        public string dispOS { get; set; } = "";
        public string dispModelo { get; set; } = "";
        public string dispId { get; set; } = "";
        public int usuarioId { get; set; } = -1;

        public NotificationTokenClass()
        {
            // The third argument covers every platform other than iOS and Android, so dispOS is
            // "Android" on any platform except iOS.
            dispOS = (string)CommonFunctions.OnPlatform("Android", "iOS", "Android");
            dispId = DependencyService.Get<ICommonFunctions>().GetDeviceId();
            dispModelo = DependencyService.Get<ICommonFunctions>().GetDeviceModel();
        }
    }
}
