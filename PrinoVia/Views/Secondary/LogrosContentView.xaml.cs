/*
 * Builds a student's progress panel from two API calls made for the rut given to the constructor.
 * Loaded first fetches a summary, whose average and test count fill two labels. Only if that
 * succeeds does it fetch the per-area list, adding one tappable grid row per area to
 * noteAvanceStack. A tap opens ExtendedAvanceViewer for that area. When the rut is the signed-in
 * user's own, the summary is also copied into Primary.Main and refreshes its test-count label. A
 * failed request is counted, and when that count matches the number of children on the user, an
 * error alert is shown and navigation goes back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using PrinoVia.Core;
using static PrinoVia.Core.ApiHelper;
using PrinoVia.Core.CustomRenderers;

namespace PrinoVia.Views.Secondary
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LogrosContentView : ContentView
	{
        /// <summary>
        /// Rut whose data is loaded; it is sent to both API calls and compared with the signed-in
        /// user's rut.
        /// </summary>
        string actualRut = "";

        public LogrosContentView (string newRut)
		{
			InitializeComponent ();

            actualRut = newRut;

            // Not awaited, so the constructor returns before any data arrives and the labels and
            // rows fill in later.
            Loaded();
        }

        public async void Loaded()
        {
            int failedRequests = 0;

            // Starts as a success value and is replaced by whichever request fails; only the final
            // error alert reads it.
            QueryResponse topResponse = new QueryResponse(true, 0, "Ok");

            // Avance

            QueryResponse<AvanceResumeClass> avanceResumeResp = await App.apiHelper.GetAvanceResume(actualRut);

            if (avanceResumeResp.IsSuccess && (avanceResumeResp.Object != null))
            {
                AvanceResumeClass avanceResume = avanceResumeResp.Object;

                avgNumberLabel.Text = avanceResume.promedio.ToString();

                evalNumberLabel.Text = avanceResume.pruebasRendidas.ToString();

                // The per-area list is requested only after the summary succeeds, so a failed
                // summary skips this call entirely.
                QueryResponse<List<AvanceClass>> avanceListResp = await App.apiHelper.GetAvance(actualRut);

                if (avanceListResp.IsSuccess && (avanceListResp.Object != null) && (avanceListResp.Object.Count > 0))
                {
                    foreach (AvanceClass avance in avanceListResp.Object)
                    {
                        Grid avanceRowGrid = new Grid()
                        {
                            HorizontalOptions = LayoutOptions.Fill,
                            VerticalOptions = LayoutOptions.Fill
                        };

                        avanceRowGrid.ColumnDefinitions = new ColumnDefinitionCollection();
                        // Four equal star columns hold area name, first note, last note and
                        // difference, in that order.
                        for (int i = 0; i < 4; i++)
                        {
                            ColumnDefinition columnAvanceDefinition = new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) };
                            avanceRowGrid.ColumnDefinitions.Add(columnAvanceDefinition);
                        }

                        // The area name is drawn in the colour CommonFunctions returns for that
                        // name, while the three numbers are white.
                        Label tempLabel1 = new Label()
                        {
                            Text = avance.areaName,
                            TextColor = CommonFunctions.GetMateColorByName(avance.areaName),
                            Margin = new Thickness(5, 5, 0, 5),
                            FontAttributes = FontAttributes.Bold,
                            FontSize = 14,
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.Center
                        };

                        Grid.SetColumn(tempLabel1, 0);
                        avanceRowGrid.Children.Add(tempLabel1);

                        Label tempLabel2 = new Label()
                        {
                            Text = avance.areaFirstNote.ToString(),
                            TextColor = Color.White,
                            Margin = new Thickness(0, 5),
                            FontAttributes = FontAttributes.Bold,
                            FontSize = 14,
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.Center
                        };

                        Grid.SetColumn(tempLabel2, 1);
                        avanceRowGrid.Children.Add(tempLabel2);

                        Label tempLabel3 = new Label()
                        {
                            Text = avance.areaLastNote.ToString(),
                            TextColor = Color.White,
                            Margin = new Thickness(0, 5),
                            FontAttributes = FontAttributes.Bold,
                            FontSize = 14,
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.Center
                        };

                        Grid.SetColumn(tempLabel3, 2);
                        avanceRowGrid.Children.Add(tempLabel3);

                        // The difference column is shown at half opacity to set it apart from the
                        // two notes.
                        Label tempLabel4 = new Label()
                        {
                            Text = avance.areaDifNote.ToString(),
                            TextColor = Color.White,
                            Margin = new Thickness(0, 5, 5, 5),
                            FontAttributes = FontAttributes.Bold,
                            FontSize = 14,
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.Center,
                            Opacity = 0.5
                        };

                        Grid.SetColumn(tempLabel4, 3);
                        avanceRowGrid.Children.Add(tempLabel4);

                        // Added after the labels and spanning all four columns, so it lies over
                        // the whole row and a tap anywhere on the row reaches it.
                        TouchBox tempTouch = new TouchBox()
                        {
                            HorizontalOptions = LayoutOptions.Fill,
                            VerticalOptions = LayoutOptions.Fill
                        };

                        Grid.SetColumnSpan(tempTouch, 4);
                        avanceRowGrid.Children.Add(tempTouch);

                        // Each loop iteration gets its own avance variable, so every row opens the
                        // viewer for its own area.
                        tempTouch.Click += (object e, EventArgs s) =>
                        {
                            App.rootFrame.navigate(new ExtendedAvanceViewer(avance.areaName));
                        };

                        // Spans all four columns and is pinned to the bottom of the row at a
                        // height of 1, acting as a row separator.
                        BoxView bottomBorderBoxView = new BoxView()
                        {
                            HorizontalOptions = LayoutOptions.Fill,
                            VerticalOptions = LayoutOptions.End,
                            Color = Color.White,
                            HeightRequest = 1
                        };

                        Grid.SetColumnSpan(bottomBorderBoxView, 4);
                        avanceRowGrid.Children.Add(bottomBorderBoxView);

                        noteAvanceStack.Children.Add(avanceRowGrid);
                    }
                }
                else if (!avanceListResp.IsSuccess)
                {
                    // A successful but empty list falls through both branches, so it adds no rows
                    // and is not counted as a failure.
                    ++failedRequests;
                    topResponse = new QueryResponse(false, avanceListResp.RespCode, avanceListResp.RespMsg);
                }

                // Only when viewing the signed-in user's own data is the shared summary in
                // Primary.Main updated.
                if (actualRut == App.thisUser.rut)
                {
                    Primary.Main.mainAvanceResume = avanceResumeResp.Object;
                    if (Primary.Main.ensayoLabel != null)
                    {
                        int mainPruebasRendidas = Primary.Main.mainAvanceResume.pruebasRendidas;
                        int mainTotalPruebas = Primary.Main.mainAvanceResume.totalPruebas;
                        // The denominator is kept at least as large as the numerator, so 7 tests
                        // taken against a total of 5 shows "7/7" rather than "7/5".
                        if (mainPruebasRendidas > mainTotalPruebas)
                            mainTotalPruebas = mainPruebasRendidas;

                        Primary.Main.ensayoLabel.Text = $"{mainPruebasRendidas}/{mainTotalPruebas}";
                    }
                }
            }
            else
            {
                ++failedRequests;
                topResponse = new QueryResponse(false, avanceResumeResp.RespCode, avanceResumeResp.RespMsg);
            }

            // At most one failure is counted per call, so with one child a single failure equals
            // the count and the alert shows, while with two children one failure leaves the view
            // open.
            if (failedRequests == App.thisUser.childrenList.Count)
            {
                await App.rootFrame.DisplayAlert("Error:", $"({topResponse.RespCode}) {topResponse.RespMsg}", "Aceptar");

                App.rootFrame.goBack();
            }
        }
    }
}
