using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Device;
using PrinoVia;
using PrinoVia.Core;
using Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrinoVia.Tests
{
    // Each test: the server stand-in with its own copy of the data on a free port, the app's settings pointed at
    // it, an empty phone storage, and the phone that starts the app as Android does.
    public abstract class PhoneTest : IDisposable
    {
        /// <summary>
        /// All four addresses below, and App.apiHelper, are static, and the storage variables apply
        /// to the whole process; that is why the assembly turns off parallel tests.
        /// </summary>
        protected readonly SoapServer server = new SoapServer();
        protected readonly Phone phone = new Phone();
        /// <summary>
        /// A new folder per test, so no test reads files an earlier one saved; Dispose deletes it.
        /// </summary>
        protected readonly string storage = Path.Combine(Path.GetTempPath(), "prinovia-tests", Guid.NewGuid().ToString("N"));

        protected PhoneTest()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture; // the screens' dates and amounts, as the tests read them
            // Set in the constructor, before any test starts the phone, so both storages land in
            // this test's folder.
            Environment.SetEnvironmentVariable("PCLSTORAGE_LOCAL_STORAGE", Path.Combine(storage, "local"));
            Environment.SetEnvironmentVariable("ANDROID_EXTERNAL_STORAGE", Path.Combine(storage, "sd"));
            App.RaldarexWsIp = App.CalrazoWsIp = App.SecWsIp = App.DesaIp = server.BaseUrl;
            // Made after the addresses are set, the same order RuleTests keeps when it changes
            // them.
            App.apiHelper = new ApiHelper();
        }

        // Patricia, the guardian of Sofía and Tomás
        protected void LogIn(string rut = "123456785", string password = "clave123")
        {
            phone.Start();
            phone.Type("userEntry", rut);
            phone.Type("pwdEntry", password);
            phone.Tap("loginButton");
        }

        protected string Screen()
        {
            // A crash fails here, not later as a text that is missing from the screen.
            Assert.Null(phone.Crash);
            return phone.Screen();
        }

        // Each text is a whole line of the screen: a label, or a tap target's name.
        protected void Shows(params string[] texts)
        {
            string screen = Screen();
            // A tap target reads "[id] name"; cutting from two past ']' leaves the name, so "[12]
            // Enviar" gives "Enviar".
            var lines = screen.Split('\n').Select(line => line.Trim()).Select(line => line.StartsWith("[") ? line.Substring(line.IndexOf(']') + 2) : line).ToList();
            foreach (string text in texts)
                Assert.True(lines.Contains(text), "\"" + text + "\" is not shown:\n" + screen);
        }

        // Taps a target by its whole name, where the name is also a number (an answer "14").
        protected void TapNamed(string name)
        {
            // The "] " before the name keeps "14" from matching "114". First throws when no target
            // has the name.
            string line = Screen().Split('\n').Select(text => text.Trim()).First(text => text.StartsWith("[") && text.EndsWith("] " + name));
            // Taps by the id between the brackets: "[7] 14" taps "7".
            phone.Tap(line.Substring(1, line.IndexOf(']') - 1));
        }

        protected void ShowsAlert(string message, string button)
        {
            // The quotes make the message match whole, not as part of a longer one.
            Assert.Contains("\"" + message + "\"", Screen());
            phone.Answer(button);
        }

        public void Dispose()
        {
            server.Dispose();
            try
            {
                // A folder that can't be deleted stays behind in the temp folder; it doesn't fail
                // the test.
                Directory.Delete(storage, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
