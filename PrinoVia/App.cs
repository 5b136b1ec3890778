/*
 * Holds the state every view reaches through static members: service base addresses, one shared
 * ApiHelper, the signed-in user and the RootFrame. The constructor shows Login first, then creates
 * the frame.
 */
using PrinoVia.Core;
using Xamarin.Forms;

namespace PrinoVia
{
    public class App : Application
    {
        // direcciones de los servicios (antes que apiHelper, que las lee al crearse)
        public static string RaldarexWsIp = "http://127.0.0.1:5180/";
        public static string CalrazoWsIp = "http://127.0.0.1:5180/";
        public static string SecWsIp = "http://127.0.0.1:5180/";
        public static string DesaIp = "http://127.0.0.1:5180/";

        public static ApiHelper apiHelper = new ApiHelper();
        public static Usuario thisUser;
        public static RootFrame rootFrame;

        public App()
        {
            MainPage = new Login();
            rootFrame = new RootFrame();
        }
    }
}
