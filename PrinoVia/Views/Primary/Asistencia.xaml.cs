/*
 * Builds an attendance screen with one tab per child of the current user, each showing overall
 * attendance and a per-area breakdown fetched from the API. Loaded shows a loading screen, then
 * for each child awaits a summary call and, if that succeeds, a per-area call. It turns each area
 * into a four-column row and passes the rows to createContentGrid, which wraps them under a
 * summary block and a header row. Failures are counted and the last one is kept, so the view can
 * alert and navigate back when every child has failed.
 */
using PrinoVia.Core;
using static PrinoVia.Core.ApiHelper;
using PrinoVia.Core.CustomRenderers;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrinoVia.Views.Primary
{
	public partial class Asistencia : ContentView
	{
		public Asistencia ()
		{
			// Must run before Loaded, because Loaded writes to actualMonthLabel and
			// assistTabbedView, which come from the XAML.
			InitializeComponent ();
            // Loaded is async void and is not awaited, so the constructor returns at once and tabs
            // appear only as each child's API calls complete.
            Loaded();
		}

        /// <summary>
        /// Children are handled one at a time, with two awaited calls each. At most one error is
        /// counted per child: either the summary call failed, or the summary succeeded and the
        /// per-area call failed.
        /// </summary>
        public async void Loaded()
        {
            // Heading is the Spanish name of the current month followed by the year, taken from
            // the device date.
            actualMonthLabel.Text = CommonFunctions.GetMonthNameEs(DateTime.Today.Month) + " " +  DateTime.Today.Year;
            // Starts as a success with code 0 and "Ok", and is overwritten on each failure, so the
            // final alert reports the last failure seen.
            QueryResponse response = new QueryResponse(true,0,"Ok");
            int errors = 0;

            // Stays up for the whole loop and is hidden only after every child has been processed.
            App.rootFrame.showLoadingScreen("Cargando...");
            foreach(Children children in App.thisUser.childrenList)
            {
                QueryResponse<AsistenciaClass> asisResponse = await App.apiHelper.GetGlobalAssist(children.rut);

                // A failed call and a successful reply with a null object both take the else
                // branch and count as an error. No tab is added for that child.
                if(asisResponse.IsSuccess && asisResponse.Object != null)
                {
                    AsistenciaClass asistencia = asisResponse.Object;
                    StackLayout allAssistStack = new StackLayout();

                    // Holds one entry per area, each with held classes, classes present and a
                    // percentage.
                    QueryResponse<List<AsistenciaExpClass>> asissExpResponse = await App.apiHelper.GetTotalAssist(children.rut);
                    // If this call succeeds but returns no list, neither branch runs. The tab is
                    // still built with an empty body and no error is counted.
                    if (asissExpResponse.IsSuccess && asissExpResponse.Object != null)
                    {                       
                        foreach (AsistenciaExpClass areaAssist in asissExpResponse.Object)
                        {
                            // One row per area. Its four columns must line up with the Clase /
                            // Realizadas / Presente / Asistencia header built in
                            // createContentGrid.
                            Grid areaStack = new Grid()
                            {
                                HorizontalOptions = LayoutOptions.Fill,
                                VerticalOptions = LayoutOptions.Fill
                            };

                            // Four equal star columns, so each column gets a quarter of the row
                            // width.
                            ColumnDefinitionCollection contentGridColumns = new ColumnDefinitionCollection();
                            for (int i = 0; i < 4; i++)
                            {
                                ColumnDefinition columnDefinition = new ColumnDefinition()
                                {
                                    Width = new GridLength(1, GridUnitType.Star),
                                };

                                contentGridColumns.Add(columnDefinition);
                            }

                            areaStack.ColumnDefinitions = contentGridColumns;

                            Label areaLabel = new Label()
                            {
                                Text = areaAssist.areaName,
                                TextColor = CommonFunctions.GetMateColorByName(areaAssist.areaName),
                                Margin = new Thickness(5,0,0,0),
                                FontAttributes = FontAttributes.Bold,
                                FontSize = 14,
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Center
                            };
                            Grid.SetColumn(areaLabel, 0);
                            areaStack.Children.Add(areaLabel);

                            Label realizadasLabel = new Label()
                            {
                                Text = areaAssist.realizadas + "",
                                TextColor = Color.White,
                                Margin = new Thickness(0),
                                FontAttributes = FontAttributes.Bold,
                                FontSize = 14,
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Center
                            };
                            Grid.SetColumn(realizadasLabel, 1);
                            areaStack.Children.Add(realizadasLabel);

                            Label presenteLabel = new Label()
                            {
                                Text = areaAssist.presente + "",
                                TextColor = Color.White,
                                Margin = new Thickness(0),
                                FontAttributes = FontAttributes.Bold,
                                FontSize = 14,
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Center
                            };
                            Grid.SetColumn(presenteLabel, 2);
                            areaStack.Children.Add(presenteLabel);

                            Label asistenciaLabel = new Label()
                            {
                                Text = areaAssist.porcentaje + "%",
                                TextColor = Color.White,
                                Margin = new Thickness(0,0,5,0),
                                FontAttributes = FontAttributes.Bold,
                                FontSize = 14,
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Center
                            };
                            Grid.SetColumn(asistenciaLabel, 3);
                            areaStack.Children.Add(asistenciaLabel);

                            allAssistStack.Children.Add(areaStack);

                            // Added after every row, including the last, so the list always ends
                            // with a white line.
                            BoxView separator = new BoxView()
                            {
                                HorizontalOptions = LayoutOptions.Fill,
                                Color = Color.White,
                                HeightRequest = 1
                            };
                            allAssistStack.Children.Add(separator);
                        }
                    }
                    else if(!asissExpResponse.IsSuccess)
                    {
                        // The tab is still added below with an empty body even though this child
                        // counts as an error, so the final check can fire while tabs are visible.
                        errors++;
                        response = new QueryResponse(false, asissExpResponse.RespCode, asissExpResponse.RespMsg);
                    }

                    // Example: porcentaje 85, presente 17 and realizadas 20 give the summary
                    // strings "85%" and "17 de 20".
                    Grid contentGrid = createContentGrid(asistencia.porcentaje + "%", asistencia.presente + " de " + asistencia.realizadas, allAssistStack);

                    // The tab title is the text before the first space, so "Ana María" becomes
                    // "Ana". A name with no space is used whole, and a name starting with a space
                    // gives an empty title.
                    int firstNameEnd = children.nombre.IndexOf(' ');
                    assistTabbedView.childrens.Add(new TabbedViewContent()
                    {
                        title = firstNameEnd < 0 ? children.nombre : children.nombre.Substring(0, firstNameEnd),
                        content = contentGrid
                    });
                }
                else
                {
                    errors++;
                    response = new QueryResponse(false, asisResponse.RespCode, asisResponse.RespMsg);
                }
            }
            App.rootFrame.hideLoadingScreen();

            // The alert fires only when the error count equals the number of children. With an
            // empty children list both are zero, so the alert shows "(0) Ok" and the view
            // navigates back.
            if(errors == App.thisUser.childrenList.Count)
            {
                await App.rootFrame.DisplayAlert("Error:", string.Format("({0}) {1}", response.RespCode, response.RespMsg), "Aceptar");
                // Runs only after the user dismisses the alert, because the DisplayAlert call is
                // awaited.
                App.rootFrame.goBack();
            }
        }

        /// <summary>
        /// Builds three rows: an auto-height summary, an auto-height header and a star-height body.
        /// The stack passed in becomes the body, and its layout options, margin and row are changed
        /// here.
        /// </summary>
        private Grid createContentGrid(string avgAssist, string presentAssist, StackLayout allAssistStack)
        {
            Grid contentGrid = new Grid();
            contentGrid.RowDefinitions = new RowDefinitionCollection()
            {
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Star }
            };

            Grid avgAssistGrid = new Grid()
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Margin = new Thickness(0,0,0,10)
            };
            Grid.SetRow(avgAssistGrid, 0);
            // Two 0.5-star columns split the width equally between the average block and the
            // classes-present block.
            avgAssistGrid.ColumnDefinitions = new ColumnDefinitionCollection()
            {
                new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) }
            };


            // Centred in its half, with a small faded caption above a large value.
            StackLayout avgAssistStack = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Fill
            };
            Grid.SetColumn(avgAssistStack, 0);

            Label avgAssistLabel = new Label()
            {
                Text = "Asistencia",
                TextColor = Color.White,
                Opacity = 0.5,
                FontSize = 13,
                FontFamily = "Arial",
                HorizontalOptions = LayoutOptions.Center
            };
            avgAssistStack.Children.Add(avgAssistLabel);

            Label avgAssistValueLabel = new Label()
            {
                Text = avgAssist,
                TextColor = Color.White,
                FontSize = 36,
                FontFamily = "Arial",
                HorizontalOptions = LayoutOptions.Center
            };
            avgAssistStack.Children.Add(avgAssistValueLabel);
            avgAssistGrid.Children.Add(avgAssistStack);

            // Mirrors avgAssistStack in the right half, showing the "presente de realizadas"
            // string.
            StackLayout actualAssistStack = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Fill
            };
            Grid.SetColumn(actualAssistStack, 1);

            Label presentAssistLabel = new Label()
            {
                Text = "Clases presente",
                TextColor = Color.White,
                Opacity = 0.5,
                FontSize = 13,
                FontFamily = "Arial",
                HorizontalOptions = LayoutOptions.Center
            };
            actualAssistStack.Children.Add(presentAssistLabel);

            Label presentAssistValueLabel = new Label()
            {
                Text = presentAssist,
                TextColor = Color.White,
                FontFamily = "Arial",
                FontSize = 36,
                HorizontalOptions = LayoutOptions.Center
            };
            actualAssistStack.Children.Add(presentAssistValueLabel);
            avgAssistGrid.Children.Add(actualAssistStack);

            contentGrid.Children.Add(avgAssistGrid);

            // Header row with a coloured background and yellow titles, placed in row 1 between the
            // summary and the per-area rows.
            Grid visualDataGrid = new Grid()
            {
                BackgroundColor = Color.FromHex("#3383c3"),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            Grid.SetRow(visualDataGrid, 1);

            ColumnDefinitionCollection contentGridColumns = new ColumnDefinitionCollection();
            for (int i = 0; i < 4; i++)
            {
                ColumnDefinition columnDefinition = new ColumnDefinition()
                {
                    Width = new GridLength(1, GridUnitType.Star)
                };

                contentGridColumns.Add(columnDefinition);
            }

            // Top border of the header. It is aligned to the top of the header cell and spans all
            // four columns, so it overlays the labels' cell instead of taking its own row.
            BoxView separator = new BoxView()
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                Color = Color.White,
                HeightRequest = 1
            };
            Grid.SetColumnSpan(separator, 4);
            visualDataGrid.Children.Add(separator);

            // The vertical margin of 7 on each header label gives the header its height, because
            // the row is auto-sized.
            Label areaLabel = new Label()
            {
                Text = "Clase",
                TextColor = Color.FromHex("#ffd729"),
                Margin = new Thickness(5,7,0,7),
                FontAttributes = FontAttributes.Bold,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(areaLabel, 0);
            visualDataGrid.Children.Add(areaLabel);

            Label realizadasLabel = new Label()
            {
                Text = "Realizadas",
                TextColor = Color.FromHex("#ffd729"),
                Margin = new Thickness(0,7),
                FontAttributes = FontAttributes.Bold,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(realizadasLabel, 1);
            visualDataGrid.Children.Add(realizadasLabel);

            Label presenteLabel = new Label()
            {
                Text = "Presente",
                TextColor = Color.FromHex("#ffd729"),
                Margin = new Thickness(0, 7),
                FontAttributes = FontAttributes.Bold,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(presenteLabel, 2);
            visualDataGrid.Children.Add(presenteLabel);

            Label asistenciaLabel = new Label()
            {
                Text = "Asistencia",
                TextColor = Color.FromHex("#ffd729"),
                Margin = new Thickness(0, 7, 5, 7),
                FontAttributes = FontAttributes.Bold,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(asistenciaLabel, 3);
            visualDataGrid.Children.Add(asistenciaLabel);

            // Bottom border, aligned to the end of the same cell as the top separator.
            BoxView separator2 = new BoxView()
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.End,
                Color = Color.White,
                HeightRequest = 1
            };
            Grid.SetColumnSpan(separator2, 4);
            visualDataGrid.Children.Add(separator2);
            contentGrid.Children.Add(visualDataGrid);

            allAssistStack.HorizontalOptions = LayoutOptions.Fill;
            // Start alignment keeps the rows packed under the header instead of stretching across
            // the star row.
            allAssistStack.VerticalOptions = LayoutOptions.Start;
            allAssistStack.Margin = new Thickness(0);
            // Row 2 is the star row, so the per-area list takes whatever height is left after the
            // summary and header.
            Grid.SetRow(allAssistStack, 2);
            contentGrid.Children.Add(allAssistStack);

            return contentGrid;
        }
    }
}
