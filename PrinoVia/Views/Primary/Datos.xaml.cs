/*
 * Shows the signed-in user's data (current month, formatted RUT, name, email, phone, birth date)
 * from App.thisUser and lets the user edit email and phone. Loaded fills the controls when the
 * view is built. enterButton_Clicked validates both entries and copies them onto App.thisUser. It
 * then sends the user to the API and writes the same object to local storage only after the API
 * reports success.
 */
using System;
using PrinoVia.Core;
using Xamarin.Forms;

namespace PrinoVia.Views.Primary
{
    public partial class Datos : ContentView
    {
        public Datos()
        {
            InitializeComponent();
            Loaded();
        }

        public void Loaded()
        {
            actualMonthLabel.Text = CommonFunctions.GetMonthNameEs(DateTime.Today.Month) + " " + DateTime.Today.Year;

            // The RUT number and its check character are joined first, because formatedRut treats
            // the last character as the part after the dash.
            rutLabel.Text = formatedRut(App.thisUser.rut + App.thisUser.verificador);
            namelabel.Text = App.thisUser.nombre;
            if (!string.IsNullOrEmpty(App.thisUser.email))
            {
                mailEntry.Text = App.thisUser.email;
            }
            if (!string.IsNullOrEmpty(App.thisUser.telefono.ToString()))
            {
                phoneEntry.Text = App.thisUser.telefono + "";
            }

            birthLabel.Text = App.thisUser.fechaNacimiento.ToString("dd/MM/yyyy");
        }

        /// <summary>
        /// Walks the string from the end, prefixing characters and inserting a dot before every
        /// fourth digit. Example "12345678K": "-K", then "678-K", "5.678-K", "345.678-K",
        /// "2.345.678-K", "12.345.678-K". An empty input returns "".
        /// </summary>
        string formatedRut(string input)
        {
            string result = "";
            int count = 0;
            for (int x = input.Length - 1; x >= 0; x--)
            {
                // The last character always becomes the check part after the dash.
                if (x == input.Length - 1)
                {
                    result = "-" + input[x];
                }
                else
                {
                    if (count < 3)
                    {
                        result = input[x] + result;
                        count += 1;
                    }
                    else
                    {
                        // A fourth digit starts a new group, so the counter restarts at 1 rather
                        // than 0.
                        result = input[x] + "." + result;
                        count = 1;
                    }
                }

            }
            return result;
        }

        /// <summary>
        /// Each check returns early on failure, so nothing is sent or saved unless every filled
        /// entry is valid. An empty entry leaves the stored value unchanged.
        /// </summary>
        async void enterButton_Clicked(object sender, EventArgs e)
        {
            if (!String.IsNullOrEmpty(mailEntry.Text))
            {
                // The appended ";" forces the last group to run to the end of the text, so the
                // input needs text, "@", text, a dot and more text.
                var match = System.Text.RegularExpressions.Regex.Match(mailEntry.Text + ";", "(.+?)@(.+?)\\.(.+?);");
                if (match.Success)
                {
                    App.thisUser.email = mailEntry.Text;
                }
                else
                {
                    await (App.rootFrame.DisplayAlert(
                        "Error",
                        "Introduce un email correcto.",
                        "Aceptar"));
                    return;
                }
            }
            if (!String.IsNullOrEmpty(phoneEntry.Text))
            {
                // The phone must fit in an int, since telefono is stored as one.
                if (int.TryParse(phoneEntry.Text, out int telefono))
                {
                    App.thisUser.telefono = telefono;
                }
                else
                {
                    await (App.rootFrame.DisplayAlert(
                        "Error",
                        "Introduce un teléfono correcto.",
                        "Aceptar"));
                    return;
                }
            }

            // The local file is rewritten only on success, so the saved copy matches what the
            // server accepted.
            var result = await App.apiHelper.ModifyUser(App.thisUser);
            if (result.IsSuccess)
            {
                await StorageCore.GenericSaveObject(App.thisUser, "savedUser.json", PCLStorage.FileSystem.Current.LocalStorage, typeof(Usuario));
                await (App.rootFrame.DisplayAlert(
                    "Listo",
                    "Se han modificado correctamente sus datos.",
                    "Aceptar"));
            }
            else
            {
                await (App.rootFrame.DisplayAlert(
                    "Error:",
                    $"({result.RespCode}) {result.RespMsg}",
                    "Aceptar"));
            }
        }
    }
}
