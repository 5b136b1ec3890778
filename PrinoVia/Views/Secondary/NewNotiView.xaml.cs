/*
 * Lets the signed-in user send a notification to one of their notification groups. Loaded fetches
 * the groups and puts each name into toPicker, keeping the fetched list in the same order so the
 * picker's selected index also indexes that list. SendNoti_Click checks the recipient, title and
 * message, builds the request and posts it. On success it confirms and navigates back. On failure
 * it shows the error and stays, keeping what was typed.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;

using PrinoVia.Core;
using static PrinoVia.Core.ApiHelper;

namespace PrinoVia.Views.Secondary
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NewNotiView : ContentView
	{
        /// <summary>
        /// Kept in the same order as toPicker's items, so destNotiGroupList[i] is the group whose
        /// name is picker item i.
        /// </summary>
        List<NotiGrupos> destNotiGroupList = new List<NotiGrupos>();

        public NewNotiView ()
		{
			InitializeComponent ();

            Loaded();
        }

        public async void Loaded()
        {
            QueryResponse<List<NotiGrupos>> resp = await App.apiHelper.GetNotiGroupList(App.thisUser.id);

            if (resp.IsSuccess && (resp.Object != null))
            {
                destNotiGroupList = resp.Object;
                foreach(var item in destNotiGroupList)
                {
                    toPicker.Items.Add(item.nombre);
                }
            }
            else
            {
                // A failed group fetch leaves nothing to pick from, so the view is closed after
                // the alert.
                await App.rootFrame.DisplayAlert("Error:", $"({resp.RespCode}) {resp.RespMsg}", "Aceptar");

                App.rootFrame.goBack();
            }
        }

        async void SendNoti_Click(object sender, EventArgs e)
        {
            // SelectedIndex is -1 while no group is chosen, and it must be checked before it is
            // used as an index below.
            if(toPicker.SelectedIndex == -1)
            {
                await App.rootFrame.DisplayAlert("Error:", $"Por favor selecciona un destinatario.", "Aceptar");
                return;
            }

            // IsNullOrEmpty lets whitespace-only text through; only a null or empty title is
            // rejected.
            if(string.IsNullOrEmpty(titleEntry.Text))
            {
                await App.rootFrame.DisplayAlert("Error:", $"Por favor introduzca un título.", "Aceptar");
                return;
            }


            if (string.IsNullOrEmpty(msgEditor.Text))
            {
                await App.rootFrame.DisplayAlert("Error:", $"Por favor introduzca un mensaje.", "Aceptar");
                return;
            }

            sendNotificationClass newNoti = new sendNotificationClass()
            {
                titulo = titleEntry.Text,
                descripcion = msgEditor.Text,
                remitenteId = App.thisUser.id,
                groupId = destNotiGroupList[toPicker.SelectedIndex].id,
                tipoId = 2
            };

            QueryResponse resp = await App.apiHelper.RegisterNotification(newNoti);
            if(resp.IsSuccess)
            {
                await App.rootFrame.DisplayAlert("Listo", $"Se ha enviado la notificación.", "Aceptar");

                App.rootFrame.goBack();
            }
            else
            {
                // The view stays open with the entered text so the user can send again.
                await App.rootFrame.DisplayAlert("Error:", $"({resp.RespCode}) {resp.RespMsg} \n\nPor favor, intenta de nuevo.", "Aceptar");
            }
        }
    }
}
