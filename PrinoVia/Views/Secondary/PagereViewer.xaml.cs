/*
 * Shows the installments of one pagare, split into a paid list and a pending list, and lets the
 * user open an external payment page for it. The constructor stores the id and starts Loaded,
 * which fetches the installments for the current user through App.apiHelper and builds one
 * three-column row per installment. Rows whose status is "Pagada" go into realPagareStack, and all
 * others go into pendPagareStack. If the query fails or returns nothing, the pay button is
 * disabled, an alert is shown and the app navigates back. payButton_Clicked uses the same id
 * together with App.thisUser.rut to build the payment address.
 */
using System;
using Plugin.PushNotification;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PrinoVia.Core;

namespace PrinoVia.Views.Secondary
{
	public partial class PagereViewer : ContentView
	{
        /// <summary>
        /// Holds the id passed to the constructor; the -1 exists only until the constructor assigns
        /// it, and both Loaded and payButton_Clicked read this value.
        /// </summary>
        private int pagareId = -1;

        public PagereViewer(int newPagareId)
		{
			InitializeComponent ();
            // Assigned after InitializeComponent so the named XAML elements exist, and before
            // Loaded, which reads it.
            pagareId = newPagareId;
            // Loaded is async void, so here it runs only up to its first await; the constructor
            // returns before any rows are added or any alert appears.
            Loaded();
        }

        public async void Loaded()
        {
            // The id is shown right away, before the network call completes.
            actualPagareLabel.Text = pagareId.ToString();
                ApiHelper.QueryResponse<List<pagareInfoClass>> Response = await App.apiHelper.GetPagareInfo(App.thisUser.rut, pagareId);
                // A successful response with a null or empty list falls to the else branch and is
                // treated as having no data rather than as an error.
                if (Response.IsSuccess && Response.Object != null && Response.Object.Count > 0)
                {

                    foreach (var pagare in Response.Object)
                    {
                        // This is an exact, case-sensitive comparison, so every other status,
                        // including null, is treated as pending.
                        if (pagare.status == "Pagada")
                        {
                            // Three star columns of weight 1 each take a third of the row width.
                            Grid detailGrid = new Grid
                            {
                                HorizontalOptions = LayoutOptions.Fill,
                                VerticalOptions = LayoutOptions.Fill,

                                ColumnDefinitions = {
                                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)},
                                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)},
                                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)},
                                }
                            };

                            Label detailLabel = new Label
                            {
                                Text = pagare.cuotaId.ToString(),
                                TextColor = Color.White,
                                Margin = new Thickness(5, 5, 0, 5),
                                FontSize = 14,
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Center

                            };
                            Grid.SetColumn(detailLabel, 0);
                            detailGrid.Children.Add(detailLabel);

                            // The n0 format adds group separators and no decimals using the
                            // current culture, e.g. 1234567 becomes $1,234,567 under en-US or
                            // $1.234.567 under es-CL.
                            Label montoLabel = new Label
                            {
                                Text = "$" + String.Format("{0:n0}", pagare.cuotaMonto),
                                TextColor = Color.White,
                                Margin = new Thickness(0, 5),
                                FontSize = 14,
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Center

                            };
                            Grid.SetColumn(montoLabel, 1);
                            detailGrid.Children.Add(montoLabel);

                            // Paid rows show the payment date; pending rows show the due date
                            // instead.
                            Label fechaLabel = new Label
                            {
                                Text = pagare.fechaPago.ToString("dd/MM/yyy"),
                                TextColor = Color.White,
                                Margin = new Thickness(0, 5, 5, 5),
                                FontSize = 14,
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Center

                            };
                            Grid.SetColumn(fechaLabel, 2);
                            detailGrid.Children.Add(fechaLabel);

                            // With no row set it sits in row 0, bottom-aligned with height 1, so
                            // it draws a separator under the labels; spanning all three columns
                            // makes it full width.
                            BoxView line = new BoxView
                            {
                                HorizontalOptions = LayoutOptions.Fill,
                                VerticalOptions = LayoutOptions.End,
                                Color = Color.White,
                                HeightRequest = 1
                            };

                            Grid.SetColumnSpan(line, 3);
                            detailGrid.Children.Add(line);

                            // Paid rows are appended in the order the API returned them.
                            realPagareStack.Children.Add(detailGrid);
                        }
                        else
                        {
                            // Same layout as the paid row, but the amount comes from montoAPagar
                            // and the date from vencimiento.
                            Grid detailGrid = new Grid
                            {
                                HorizontalOptions = LayoutOptions.Fill,
                                VerticalOptions = LayoutOptions.Fill,

                                ColumnDefinitions = {
                                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)},
                                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)},
                                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)},
                                }
                            };

                            Label detailLabel = new Label
                            {
                                Text = pagare.cuotaId.ToString(),
                                TextColor = Color.White,
                                Margin = new Thickness(5, 5, 0, 5),
                                FontSize = 14,
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Center

                            };
                            Grid.SetColumn(detailLabel, 0);
                            detailGrid.Children.Add(detailLabel);

                            Label montoLabel = new Label
                            {
                                Text = "$" + String.Format("{0:n0}", pagare.montoAPagar),
                                TextColor = Color.White,
                                Margin = new Thickness(0, 5),
                                FontSize = 14,
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Center

                            };
                            Grid.SetColumn(montoLabel, 1);
                            detailGrid.Children.Add(montoLabel);

                            Label fechaLabel = new Label
                            {
                                Text = pagare.vencimiento.ToString("dd/MM/yyy"),
                                TextColor = Color.White,
                                Margin = new Thickness(0, 5, 5, 5),
                                FontSize = 14,
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Center

                            };
                            Grid.SetColumn(fechaLabel, 2);
                            detailGrid.Children.Add(fechaLabel);

                            BoxView line = new BoxView
                            {
                                HorizontalOptions = LayoutOptions.Fill,
                                VerticalOptions = LayoutOptions.End,
                                Color = Color.White,
                                HeightRequest = 1
                            };

                            Grid.SetColumnSpan(line, 3);
                            detailGrid.Children.Add(line);

                            // Pending rows are appended to the second stack in the order received.
                            pendPagareStack.Children.Add(detailGrid);

                        }

                    }
                }
                else
                {
                    // Disabled before the alert so the pay action cannot be started for an id that
                    // returned no data.
                    payButton.IsEnabled = false;
                    if (!Response.IsSuccess)
                    {
                        // Shows the response code in parentheses followed by its message; the
                        // await holds off navigation until the alert is dismissed.
                        await App.rootFrame.DisplayAlert("Error:", string.Format("({0}) {1}", Response.RespCode, Response.RespMsg), "Aceptar");
                        // Leaves this view once the error alert is closed.
                        App.rootFrame.goBack();
                    }
                    else
                    {
                        // Same exit path as the error case, with a fixed message instead of the
                        // response code.
                        await App.rootFrame.DisplayAlert("", "No hay información para mostrar", "Aceptar");
                        App.rootFrame.goBack();
                    }
                }
        }

        private void payButton_Clicked(object sender, EventArgs e)
        {

            // Appends pagareId and the current user's rut as query values and hands the address to
            // the platform to open outside the app.
            Device.OpenUri(new System.Uri("https://portal.example/gnr/gnrpagos2PR_2.asp?NP=" + pagareId.ToString() + "&RR=" + App.thisUser.rut));
            
        }
    }
}
