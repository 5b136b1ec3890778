/*
 * Lists the signed-in user's subjects as tappable colored rows under the current month and year.
 * Loaded is started from the constructor and keeps the shared frame's loading overlay up while
 * GetRamoByRut runs. It turns the result into EjercicioClass items and adds one row per item to
 * ramosStack, and a tap on a row opens EjercicioViewer for that item. A failed query shows the
 * response code and message, then steps the frame back.
 */
using System;
using System.Collections.Generic;
using PrinoVia.Core;
using static PrinoVia.Core.ApiHelper;
using PrinoVia.Core.CustomRenderers;
using PrinoVia.Views.Secondary;
using Xamarin.Forms;

namespace PrinoVia.Views.Primary
{
    public partial class Ejercicios : ContentView
    {
        public Ejercicios()
        {
            InitializeComponent();
            Loaded();
        }

        /// <summary>
        /// The constructor does not await this, so the view is built before the rows arrive.
        /// App.thisUser must already be set, because its rut is read here.
        /// </summary>
        public async void Loaded()
        {
            actualMonthLabel.Text = CommonFunctions.GetMonthNameEs(DateTime.Today.Month) + " " + DateTime.Today.Year;

            App.rootFrame.showLoadingScreen("Cargando...");
            QueryResponse<List<RamoClass>> queryRamos = await App.apiHelper.GetRamoByRut(App.thisUser.rut);
            App.rootFrame.hideLoadingScreen();

            if (queryRamos.IsSuccess && queryRamos.Object != null)
            {
                foreach (EjercicioClass ejercicio in EjercicioClass.copyFromRamoList(queryRamos.Object))
                {
                    Grid ramoGrid = new Grid()
                    {
                        BackgroundColor = ejercicio.defaultBgColor,
                        HorizontalOptions = LayoutOptions.Fill,
                        HeightRequest = 45
                    };

                    Label ramoNameLabel = new Label()
                    {
                        Text = ejercicio.materiaName,
                        TextColor = Color.White,
                        FontSize = 16,
                        Margin = new Thickness(10, 0),
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Center
                    };
                    ramoGrid.Children.Add(ramoNameLabel);

                    // The box is added after the label, so it covers the whole row and takes the
                    // tap. Each foreach pass gets its own ejercicio, so every handler opens its
                    // own row's item.
                    TouchBox ramoTouch = new TouchBox()
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.Fill
                    };
                    ramoTouch.Click += (object e, EventArgs s) =>
                    {
                        App.rootFrame.navigate(new EjercicioViewer(ejercicio));
                    };
                    ramoGrid.Children.Add(ramoTouch);

                    ramosStack.Children.Add(ramoGrid);
                }
            }
            else
            {
                await App.rootFrame.DisplayAlert("Error:", string.Format("({0}) {1}", queryRamos.RespCode, queryRamos.RespMsg), "Aceptar");
                App.rootFrame.goBack();
            }
        }
    }
}
