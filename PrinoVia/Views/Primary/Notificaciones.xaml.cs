/*
 * Shows the user's notifications and marks the unread ones as read. Loaded fetches the list under
 * the loading overlay. For each notification it adds a block (title, text, date, read state) and a
 * separator to notiStack, and it gathers the ids not yet read. Those ids go to
 * markNotificationsAsReaded in one call. The home screen's unread counter is then set from the
 * outcome.
 */
using System;
using System.Collections.Generic;
using PrinoVia.Core;
using static PrinoVia.Core.ApiHelper;
using PrinoVia.Views.Secondary;
using Xamarin.Forms;

namespace PrinoVia.Views.Primary
{
    public partial class Notificaciones : ContentView
    {
        public Notificaciones()
        {
            InitializeComponent();
            Loaded();
        }

        public async void Loaded()
        {
            actualMonthLabel.Text = CommonFunctions.GetMonthNameEs(DateTime.Today.Month) + " " + DateTime.Today.Year;

            App.rootFrame.showLoadingScreen("Cargando...");
            QueryResponse<List<NotiClass>> notiResp = await App.apiHelper.getNotifications(App.thisUser.rut);
            App.rootFrame.hideLoadingScreen();

            // A -2 answer leaves the page empty with no alert and returns before the home counter
            // is touched. Any other failure shows an alert and steps the frame back.
            if (!notiResp.IsSuccess || notiResp.Object == null)
            {
                if (notiResp.RespCode != -2) // -2: sin notificaciones
                {
                    await App.rootFrame.DisplayAlert("Error:", string.Format("({0}) {1}", notiResp.RespCode, notiResp.RespMsg), "Aceptar");
                    App.rootFrame.goBack();
                }
                return;
            }

            List<int> unreadIds = new List<int>();
            foreach (NotiClass noti in notiResp.Object)
            {
                StackLayout notiItemStack = new StackLayout()
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    Margin = new Thickness(5)
                };

                notiItemStack.Children.Add(new Label()
                {
                    Text = noti.titulo,
                    TextColor = Color.White,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 16
                });
                notiItemStack.Children.Add(new Label()
                {
                    Text = noti.descripcion,
                    TextColor = Color.White,
                    FontSize = 14
                });
                // HH gives 24-hour time, such as 14:05, and each '/' becomes the current culture's
                // date separator.
                notiItemStack.Children.Add(new Label()
                {
                    Text = noti.fecha.ToString("dd/MM/yyyy HH:mm"),
                    TextColor = Color.White,
                    Opacity = 0.5,
                    FontSize = 12
                });
                // Unread entries are labelled in yellow. These labels are built before the mark
                // call below and are not changed after it.
                notiItemStack.Children.Add(new Label()
                {
                    Text = noti.leido ? "Leída" : "No leída",
                    TextColor = noti.leido ? Color.White : Color.FromHex("#ffd72b"),
                    FontSize = 12
                });
                notiStack.Children.Add(notiItemStack);

                BoxView separator = new BoxView()
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    Color = Color.White,
                    HeightRequest = 1
                };
                notiStack.Children.Add(separator);

                if (!noti.leido)
                {
                    unreadIds.Add(noti.id);
                }
            }

            int unreadCount = unreadIds.Count;
            // With nothing unread, no call is made and the counter is set to 0. On success the
            // counter drops to 0. On failure it keeps the number of unread ids, for example 3.
            if (unreadCount > 0)
            {
                QueryResponse markResp = await App.apiHelper.markNotificationsAsReaded(unreadIds, App.thisUser.id);
                if (markResp.IsSuccess)
                {
                    unreadCount = 0;
                }
                else
                {
                    await App.rootFrame.DisplayAlert("Error:", string.Format("({0}) {1}", markResp.RespCode, markResp.RespMsg), "Aceptar");
                }
            }

            // Main.notificacionesLabel is a static field and may be null, in which case no counter
            // is updated.
            if (Main.notificacionesLabel != null)
            {
                Main.notificacionesLabel.Text = unreadCount.ToString();
            }
        }

        private void NewNoti_Clicked(object sender, EventArgs e)
        {
            App.rootFrame.navigate(new NewNotiView());
        }
    }
}
