/*
 * Lists the payment notes of every child of the signed-in user, querying the API once per child in
 * sequence while a loading screen is shown. Each returned note becomes a tappable row that opens
 * PagereViewer for its id. Failures are only counted unless every child fails; then the last error
 * is shown in an alert and the view navigates back.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrinoVia.Views.Primary
{
    public partial class CCorriente : ContentView
    {
        public CCorriente()
        {
            InitializeComponent();
            Loaded();
        }

        /// <summary>
        /// Being async void, the constructor starts this without waiting, so the view appears
        /// before the rows arrive.
        /// </summary>
        public async void Loaded ()
        {
            //build date label
            actualYearLabel.Text = DateTime.Today.Year.ToString();

            // errorCounter counts children whose query failed, and lastError keeps only the most
            // recent failure. With an empty childrenList the count of 0 equals the list count, so
            // the alert below shows this initial "(0) Ok" value.
            int errorCounter = 0;
            Core.ApiHelper.QueryResponse lastError = new Core.ApiHelper.QueryResponse ( true , 0 , "Ok" );

            App.rootFrame.showLoadingScreen ( "Cargando..." );
            foreach (var child in App.thisUser.childrenList)
            {
                // Each child is awaited before the next query starts, so total loading time is the
                // sum of all the queries.
                Core.ApiHelper.QueryResponse<List<Core.pagareResumeClass>> pagaresQuery = await App.apiHelper.GetPagareResume ( child.rut );
                // A successful response with a null Object is treated the same as a failed one.
                if (pagaresQuery.IsSuccess && pagaresQuery.Object != null)
                {
                    foreach (var pag in pagaresQuery.Object)
                    {
                        //build listElem
                        {
                            var currPagareGrid = new Grid
                            {
                                HorizontalOptions = LayoutOptions.Fill,
                                VerticalOptions = LayoutOptions.Fill,
                                ColumnDefinitions = new ColumnDefinitionCollection
                                {
                                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star ) },
                                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star ) }
                                }
                            };

                            var currPagareIdLabel = new Label
                            {
                                Text = pag.pagareId.ToString(),
                                TextColor = Color.White,
                                Margin = new Thickness( 5 , 0 , 0 , 0 ),
                                FontAttributes = FontAttributes.Bold,
                                FontSize = 14,
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Center
                            };
                            Grid.SetColumn ( currPagareIdLabel , 0 );
                            currPagareGrid.Children.Add ( currPagareIdLabel );

                            var currPagareStudentNameLabel = new Label
                            {
                                Text = pag.alumnoName,
                                TextColor = Color.White,
                                Margin = 0,
                                FontAttributes = FontAttributes.Bold,
                                FontSize = 14,
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Center
                            };
                            Grid.SetColumn ( currPagareStudentNameLabel , 1 );
                            currPagareGrid.Children.Add ( currPagareStudentNameLabel );

                            var currPagareTapBox = new Core.CustomRenderers.TouchBox
                            {
                                HorizontalOptions = LayoutOptions.Fill,
                                VerticalOptions = LayoutOptions.Fill
                            };
                            // The handler uses this copied int, so each row navigates with its own
                            // note id.
                            int pagareId = pag.pagareId;
                            currPagareTapBox.Click += ( object e , EventArgs s ) =>
                            {
                                App.rootFrame.navigate ( new Secondary.PagereViewer ( pagareId ) );
                            };
                            // Spans both columns and is added last, so it sits over both labels
                            // and takes the tap.
                            Grid.SetColumn ( currPagareTapBox , 0 );
                            Grid.SetColumnSpan ( currPagareTapBox , 2 );
                            currPagareGrid.Children.Add ( currPagareTapBox );

                            pagareListStack.Children.Add ( currPagareGrid );

                            // Row and separator are separate children of pagareListStack, so each
                            // note adds two children.
                            BoxView currPagareBotLine = new BoxView { HorizontalOptions = LayoutOptions.Fill , Color = Color.White , HeightRequest = 1 };
                            pagareListStack.Children.Add ( currPagareBotLine );
                        }
                    }
                }
                else
                {
                    errorCounter++;
                    lastError = new Core.ApiHelper.QueryResponse ( false , pagaresQuery.RespCode, pagaresQuery.RespMsg );
                }
            }
            App.rootFrame.hideLoadingScreen();

            // Only a total failure triggers the alert. For example, with 3 children of which 2
            // fail, no alert appears and only the third child's notes are listed. If all 3 fail,
            // the message comes from the third child's response.
            if (errorCounter == App.thisUser.childrenList.Count)
            {
                await App.rootFrame.DisplayAlert ( "Error:" , $"({lastError.RespCode}) {lastError.RespMsg}" , "Aceptar" );
                // Runs only after the user dismisses the awaited alert.
                App.rootFrame.goBack ();
            }
        }
    }
}
