/*
 * Builds a Xamarin.Forms view in code with two lists: in rendirStack, one row per area for joining
 * or leaving a test, and in historyStack, one row per area for the tests the user identified by
 * actualRut has joined. The constructor stores the lists and the identifier, then Loaded creates
 * every row. Each row's TouchBox handlers capture local state such as inscrito and
 * simInscritoInRamo and change it as the user acts. Joining goes through a popup: a row click
 * fills selectDayStack and selectHourGrid, a time-slot click sets selectedPruebaId, and
 * selectPruebaOk_Clicked sends it and raises EnsayoInscrited so the matching row updates itself.
 * After a successful join or leave, updateSimInscritos fetches the joined list again and rebuilds
 * only historyStack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrinoVia.Core;
using static PrinoVia.Core.ApiHelper;
using PrinoVia.Core.CustomRenderers;
using Xamarin.Forms;

namespace PrinoVia.Views.Secondary
{
    public partial class EnsayosDetails : ContentView
    {
        /// <summary>
        /// Scheduled sessions. Loaded groups them by areaId into one row each, and the row's click
        /// handler groups that row's items again by fecha to build the day and time picker.
        /// </summary>
        private List<SalasSimProgramadas> salasSimProgramadas;
        private List<SimProgramadas> simProgramadas;

        /// <summary>
        /// Read by Loaded to mark rows as joined and to build the history list. updateSimInscritos
        /// replaces it with a new list from the API, but rows already in rendirStack keep the state
        /// they captured when they were built.
        /// </summary>
        private List<SimInscrito> simInscritos;
        // manejar simInscritos con una lista que estará actualizada en todo momento

        private string actualRut = "";

        /// <summary>
        /// The pruebaId of the time slot picked in the popup, or -1 when none is picked.
        /// selectPruebaOk_Clicked sends nothing while it is -1, and the day click, confirm and
        /// cancel handlers all set it back to -1.
        /// </summary>
        private int selectedPruebaId = -1;

        /// <summary>
        /// The lists are stored as given, not copied. The UI is built at once, so all three lists
        /// must be non-null before construction.
        /// </summary>
        public EnsayosDetails(List<SalasSimProgramadas> newSalasSim, List<SimProgramadas> newSimProg, List<SimInscrito> newSimInscritos, string newRut)
        {
            // Must run before Loaded, because Loaded adds children to XAML-named elements such as
            // rendirStack and historyStack that this call creates.
            InitializeComponent();

            salasSimProgramadas = newSalasSim;
            simProgramadas = newSimProg;
            simInscritos = newSimInscritos;

            actualRut = newRut;
            
            // Loaded never clears rendirStack or historyStack, so each later call of this public
            // method would add a second set of rows.
            Loaded();
        }

        /// <summary>
        /// Builds both lists from the stored fields. Most of the behaviour lives in the click
        /// handlers wired here, and they keep working on the locals of the loop pass that created
        /// them.
        /// </summary>
        public void Loaded()
        {
            // LINQ GroupBy keeps the order in which each areaId first appears, and every group has
            // at least one item, so salaSimList[0] is always valid for the area name and colour.
            foreach (var salaSimList in salasSimProgramadas.GroupBy(u => u.areaId).Select(grp => grp.ToList()).ToList())
            {
                // These two locals are captured by the row's click handler and by the
                // EnsayoInscrited handlers. Each loop pass gets its own pair, so every area row
                // keeps its own joined state and its own joined session.
                var inscrito = false;
                var simInscritoInRamo = new SalasSimProgramadas();
                
                // Three columns hold the area name, the joined session text and the 72-unit action
                // button. They are sized 1* and 2* for the two text columns.
                var mainGrid = new Grid()
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                        new ColumnDefinition { Width = 72 }
                    }
                };
                
                var areaNameLabel = new Label()
                {
                    Text = salaSimList[0].areaName,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = CommonFunctions.GetMateColorByName(salaSimList[0].areaName),
                    Margin = new Thickness(5, 5, 0, 5),
                    FontSize = 14,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };
                // Grid.Children.Add(view, column, row) places the label in column 0, row 0.
                mainGrid.Children.Add(areaNameLabel, 0, 0);
                
                // Its text is empty until the area has a joined session, so unjoined rows show
                // only the name and the button.
                var salaSimFechaLabel = new Label()
                {
                    TextColor = Color.White,
                    Margin = new Thickness(0, 5),
                    LineBreakMode = LineBreakMode.WordWrap,
                    FontSize = 14,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };
                
                // control de si está inscrito y seteo de datos en el campo salaSimFechaLabel
                foreach (var inscritoCheck in simInscritos)
                {
                    // Looks for the first registration whose pruebaId matches any session of this
                    // area.
                    if (salaSimList.Any(item => item.pruebaId == inscritoCheck.pruebaId))
                    {
                        inscrito = true;
                        // Any has just found a match with the same test, so Find returns that
                        // session, the null check passes and the loop stops at the first matching
                        // registration.
                        simInscritoInRamo = salaSimList.Find(item => item.pruebaId == inscritoCheck.pruebaId);
                        
                        if (simInscritoInRamo != null)
                        {
                            break;
                        }

                        inscrito = false;
                    }
                }

                // Example: a joined session on day 5 of month 3 with times 08:30 and 10:00 in sala
                // 12 gives "5 de " plus the month name from GetMonthNameEs(3), then " de
                // 08:30-10:00. Sala 12". The colon in the format string is escaped.
                if (inscrito)
                {
                    salaSimFechaLabel.Text = simInscritoInRamo.fecha.Day + " de " + CommonFunctions.GetMonthNameEs(simInscritoInRamo.fecha.Month) + " de " + simInscritoInRamo.horaInicio.ToString("hh\\:mm") + "-" + simInscritoInRamo.horaTermino.ToString("hh\\:mm") + ". Sala " + simInscritoInRamo.sala;
                }
                
                mainGrid.Children.Add(salaSimFechaLabel, 1, 0);

                // A 32×32 container that stacks the icon and a transparent TouchBox in the same
                // cell, so a tap anywhere on the icon reaches the TouchBox.
                var selectButton = new Grid()
                {
                    HeightRequest = 32,
                    WidthRequest = 32
                };

                mainGrid.Children.Add(selectButton, 2, 0);

                var actionImage = new UniversalImage()
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Fill,
                    Margin = new Thickness(5)
                };

                // The icon shows what a tap will do: the cancel icon when the area is already
                // joined, and the check icon when it can be joined.
                if (inscrito)
                {
                    actionImage.UniversalSource = "Images/Icons/cancelIcon.png";
                }
                else
                {
                    actionImage.UniversalSource = "Images/Icons/checkEnsayo.png";
                }
                
                selectButton.Children.Add(actionImage);

                var actionTouchBox = new TouchBox()
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill
                };

                // Added after the image, so it sits on top and receives the taps.
                selectButton.Children.Add(actionTouchBox);
                
                // The handler reads the captured inscrito on each tap, not its value when it was
                // wired. After a leave or a join changes it, the same button switches between
                // leaving and opening the picker.
                actionTouchBox.Click += async (e, s) =>
                {
                    if (inscrito)
                    {
                        // The third argument is 0 here and 1 in selectPruebaOk_Clicked, and that
                        // is the only difference between the leave and join calls.
                        var queryDeleteEnsayo = await App.apiHelper.SetSimInscripcion(actualRut, simInscritoInRamo.pruebaId, 0);
                        
                        if (queryDeleteEnsayo.IsSuccess)
                        {
                            await App.rootFrame.DisplayAlert("Listo", "Se ha desinscrito correctamente del ensayo.", "Aceptar");
                            actionImage.UniversalSource = "Images/Icons/checkEnsayo.png";
                            inscrito = false;
                            // After a leave the row is reset to the unjoined look.
                            // simInscritoInRamo keeps the old session until a later join replaces
                            // it.
                            salaSimFechaLabel.Text = "";
                            
                            // Started without await and returns at its first await, so the alert
                            // above has already closed, and the history list refreshes after the
                            // API answers.
                            updateSimInscritos();
                        }
                        else
                        {
                            // On failure the row is left as it was, so the user can tap again.
                            await App.rootFrame.DisplayAlert("Error", "Ha ocurrido un error al tratar de desinscribirse del ensayo:\n" + queryDeleteEnsayo.RespMsg, "Aceptar");
                        }
                    }
                    else
                    {
                        // Stays disabled until a time slot is tapped.
                        selectPruebaOk.IsEnabled = false;
                        
                        // Parallel lists indexed by day: the time-slot panel and the day header at
                        // each index belong to the same date. Both get one entry per loop pass.
                        var fechaHourGridList = new List<StackLayout>();
                        var fechaGridList = new List<Grid>();
                        
                        // One pass per distinct fecha in this area, in order of first appearance.
                        // Every session on that date becomes a selectable slot under it.
                        foreach (var salaSimDayList in salaSimList.GroupBy(u => u.fecha).Select(grp => grp.ToList()).ToList())
                        {
                            // Read before this day's entries are added at the end of the pass, so
                            // it equals the index this day will have in both lists.
                            var thisDayIndex = fechaHourGridList.Count;
                            
                            // grid fecha a seleccionar
                            var fechaGrid = new Grid()
                            {
                                HorizontalOptions = LayoutOptions.Fill
                            };

                            var fechaGridLabel = new Label()
                            {
                                Text = salaSimDayList[0].fecha.Day + " de " + CommonFunctions.GetMonthNameEs(salaSimDayList[0].fecha.Month),
                                TextColor = Color.Black,
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Center,
                                Margin = new Thickness(5)
                            };
                            
                            fechaGrid.Children.Add(fechaGridLabel);

                            var touchBoxFecha = new TouchBox()
                            {
                                HorizontalOptions = LayoutOptions.Fill,
                                VerticalOptions = LayoutOptions.Fill
                            };

                            // Shows only this day's time-slot panel and highlights only this day's
                            // header. The loop also clears selectedPruebaId and disables OK, so
                            // moving to another day drops any slot already picked. When the list
                            // is empty the loop does nothing.
                            touchBoxFecha.Click += (e, s) =>
                            {
                                // tuchbox fecha selected

                                for (int f = 0; f < fechaHourGridList.Count; f++)
                                {
                                    selectedPruebaId = -1;
                                    selectPruebaOk.IsEnabled = false;
                                    
                                    if (f == thisDayIndex)
                                    {
                                        fechaHourGridList[f].IsVisible = true;
                                        // Xamarin.Forms FromRgba with int arguments uses a 0–255
                                        // scale, so alpha 50 is black at about 20% opacity, which
                                        // gives a light grey highlight.
                                        fechaGridList[f].BackgroundColor = Color.FromRgba(0, 0, 0, 50);
                                    }
                                    else
                                    {
                                        fechaHourGridList[f].IsVisible = false;
                                        fechaGridList[f].BackgroundColor = Color.Transparent;
                                    }
                                }
                            };
                                
                            fechaGrid.Children.Add(touchBoxFecha);
                            
                            // grid por fecha (hora, pruebaId) a seleccionar
                            
                            var hourGridList = new List<Grid>();
                            
                            var fechaHourGrid = new StackLayout();

                            // Counts the slots of this day. Each slot copies it into thisHourIndex
                            // so its click handler keeps its own position and not the last value
                            // of the counter.
                            var hourIndex = 0;
                            
                            foreach (var salaSimHourToSelect in salaSimDayList)
                            {
                                var thisHourIndex = hourIndex;
                                
                                var hourGrid = new Grid()
                                {
                                    HorizontalOptions = LayoutOptions.Fill
                                };

                                // agregar las horas y salas aqui
                                var hourGridLabel = new Label()
                                {
                                    Text = "Sala " + salaSimHourToSelect.sala + ", de " +
                                           salaSimHourToSelect.horaInicio.ToString("hh\\:mm") + " a " +
                                           salaSimHourToSelect.horaTermino.ToString("hh\\:mm"),
                                    TextColor = Color.Black,
                                    HorizontalOptions = LayoutOptions.Start,
                                    VerticalOptions = LayoutOptions.Center,
                                    Margin = new Thickness(5)
                                };
                                
                                hourGrid.Children.Add(hourGridLabel);

                                var touchBoxHour = new TouchBox()
                                {
                                    HorizontalOptions = LayoutOptions.Fill,
                                    VerticalOptions = LayoutOptions.Fill
                                };

                                // Picks this session's pruebaId, enables OK and highlights only
                                // this slot among the same day's slots. Slots of other days are
                                // hidden, and their highlight is cleared when their day is tapped.
                                touchBoxHour.Click += (e, s) =>
                                {
                                    selectedPruebaId = salaSimHourToSelect.pruebaId;
                                    selectPruebaOk.IsEnabled = true;
                                    
                                    for (int h = 0; h < hourGridList.Count; h++)
                                    {
                                        if (h == thisHourIndex)
                                        {
                                            hourGridList[h].BackgroundColor = Color.FromRgba(0, 0, 0, 50);
                                        }
                                        else
                                        {
                                            hourGridList[h].BackgroundColor = Color.Transparent;
                                        }
                                    }
                                };
                                
                                hourGrid.Children.Add(touchBoxHour);
                                
                                var hourGridLineSep = new BoxView()
                                {
                                    HorizontalOptions = LayoutOptions.Fill,
                                    VerticalOptions = LayoutOptions.End,
                                    HeightRequest = 1,
                                    Color = Color.Black
                                };

                                hourGrid.Children.Add(hourGridLineSep);
                                
                                fechaHourGrid.Children.Add(hourGrid);
                                hourGridList.Add(hourGrid);

                                // A second handler on the same day TouchBox, one per slot. Tapping
                                // the day clears every slot highlight of that day, in line with
                                // the reset of selectedPruebaId.
                                touchBoxFecha.Click += (eFecha, sFecha) =>
                                {
                                    hourGrid.BackgroundColor = Color.Transparent;
                                };
                                
                                hourIndex++;
                                
                                // subscribe para recargar si es que se inscribe en este mismo ciclo
                                EnsayoInscrited += (sender, id) => 
                                {
                                    if (salaSimHourToSelect.pruebaId == id)
                                    {
                                        actionImage.UniversalSource = "Images/Icons/cancelIcon.png";
                                        inscrito = true;
                                        simInscritoInRamo = salaSimHourToSelect;
                                        salaSimFechaLabel.Text = salaSimHourToSelect.fecha.Day + " de " + CommonFunctions.GetMonthNameEs(salaSimHourToSelect.fecha.Month) + " de " + salaSimHourToSelect.horaInicio.ToString("hh\\:mm") + "-" + salaSimHourToSelect.horaTermino.ToString("hh\\:mm") + ". Sala " + salaSimHourToSelect.sala;
                                        // Rebuilds the history list from the server so it matches
                                        // the new registration.
                                        updateSimInscritos();
                                    }
                                };
                            }
                            
                            // linea separadora 2
                            
                            var fechaGridLineSep = new BoxView()
                            {
                                HorizontalOptions = LayoutOptions.Fill,
                                VerticalOptions = LayoutOptions.End,
                                HeightRequest = 1,
                                Color = Color.Black
                            };

                            fechaGrid.Children.Add(fechaGridLineSep);
                            
                            // When the picker opens, the first date is expanded and highlighted
                            // and the others are collapsed.
                            if (thisDayIndex == 0)
                            {
                                fechaHourGrid.IsVisible = true;
                                fechaGrid.BackgroundColor = Color.FromRgba(0, 0, 0, 50);
                            }
                            else
                            {
                                fechaHourGrid.IsVisible = false;
                                fechaGrid.BackgroundColor = Color.Transparent;
                            }
                            
                            fechaHourGridList.Add(fechaHourGrid);
                            // All days' slot panels are stacked in selectHourGrid and all day
                            // headers in selectDayStack. Visibility decides which panel shows. The
                            // confirm and cancel handlers clear both containers.
                            selectHourGrid.Children.Add(fechaHourGrid);
                            
                            selectDayStack.Children.Add(fechaGrid);
                            fechaGridList.Add(fechaGrid);

                        }

                        // Opens the picker over the page. contentBlock is shown and ensayosContent
                        // dimmed to half opacity. selectPruebaOk_Clicked on success and
                        // selectPruebaCancel_Clicked reverse these three settings.
                        selectPruebaFrame.IsVisible = true;
                        contentBlock.IsVisible = true;
                        ensayosContent.Opacity = 0.5;
                    }
                };
                
                // linea separadora
                
                var lineSep = new BoxView()
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.End,
                    HeightRequest = 1,
                    Color = Color.White
                };

                // The white separator spans all three columns so it underlines the whole row.
                Grid.SetColumnSpan(lineSep, 3);
                mainGrid.Children.Add(lineSep);

                rendirStack.Children.Add(mainGrid);
            }

            // The placeholder appears only when there are no scheduled sessions at all, in which
            // case the loop above added no rows.
            if (salasSimProgramadas.Count == 0)
            {
                var itemGrid = new Grid()
                {
                    HorizontalOptions = LayoutOptions.Fill
                };

                var noEnsayosLabel = new Label()
                {
                    Text = "No hay simulacros disponibles.",
                    TextColor = Color.White,
                    Margin = new Thickness(0, 5),
                    LineBreakMode = LineBreakMode.WordWrap,
                    FontSize = 14,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };

                itemGrid.Children.Add(noEnsayosLabel);
                
                rendirStack.Children.Add(itemGrid);
            }
            
            // The history list has one row per areaId among the joined tests. updateSimInscritos
            // builds the same rows again, so a change here should be mirrored there to keep both
            // looking alike.
            foreach (var simHistoryList in simInscritos.GroupBy(u => u.areaId).Select(grp => grp.ToList()).ToList())
            {
                var itemGrid = new Grid()
                {
                    HorizontalOptions = LayoutOptions.Fill
                };

                var areaNameLabel = new Label()
                {
                    Text = simHistoryList[0].areaName,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = CommonFunctions.GetMateColorByName(simHistoryList[0].areaName),
                    Margin = new Thickness(5),
                    FontSize = 14,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };
                itemGrid.Children.Add(areaNameLabel, 0, 0);

                // A TouchBox added without a column or row covers the item, so a tap anywhere on
                // it opens the area's detail popup.
                var selectButton = new TouchBox()
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill
                };
                
                itemGrid.Children.Add(selectButton);
                
                // para listar sim del area con click
                selectButton.Click += (e, s) =>
                {
                    simHistoryFrameTitle.Text = String.Format("Simulacros inscritos de {0}", simHistoryList[0].areaName);
                    
                    // One line per joined test of the area, showing the test name, the date and
                    // time, and the sala.
                    foreach (var inscrito in simHistoryList)
                    {
                        var historyGrid = new Grid()
                        {
                            HorizontalOptions = LayoutOptions.Fill,
                            VerticalOptions = LayoutOptions.Fill,
                            ColumnDefinitions = new ColumnDefinitionCollection
                            {
                                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                                new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                            }
                        };
                        
                        var areaName = new Label()
                        {
                            Text = inscrito.pruebaName,
                            TextColor = Color.Black,
                            FontAttributes = FontAttributes.Bold,
                            Margin = new Thickness(5, 5, 0, 5),
                            FontSize = 14,
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.Center
                        };
                        
                        historyGrid.Children.Add(areaName, 0, 0);
                        
                        // Same format as the joined-session text in rendirStack, but without the
                        // sala, which has its own column here.
                        var dateString = inscrito.fecha.Day + " de " + CommonFunctions.GetMonthNameEs(inscrito.fecha.Month) + " de " + inscrito.horaInicio.ToString("hh\\:mm") + "-" + inscrito.horaTermino.ToString("hh\\:mm");
                        
                        var date = new Label()
                        {
                            Text = dateString,
                            TextColor = Color.Black,
                            Margin = new Thickness(0, 5),
                            FontSize = 14,
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.Center
                        };
                        
                        historyGrid.Children.Add(date, 1, 0);
                        
                        var sala = new Label()
                        {
                            Text = "Sala " + inscrito.sala,
                            TextColor = Color.Black,
                            Margin = new Thickness(0, 5, 5, 5),
                            FontSize = 14,
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.Center
                        };
                        
                        historyGrid.Children.Add(sala, 2, 0);
                        
                        var lineSep2 = new BoxView()
                        {
                            HorizontalOptions = LayoutOptions.Fill,
                            VerticalOptions = LayoutOptions.End,
                            HeightRequest = 1,
                            Color = Color.Black
                        };
                        
                        Grid.SetColumnSpan(lineSep2, 3);
                        historyGrid.Children.Add(lineSep2);

                        simHistoryStack.Children.Add(historyGrid);
                    }

                    // Opens the popup the same way the session picker does.
                    // simHistoryClose_Clicked reverses it.
                    simHistoryFrame.IsVisible = true;
                    contentBlock.IsVisible = true;
                    ensayosContent.Opacity = 0.5;
                };
                
                var lineSep = new BoxView()
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.End,
                    HeightRequest = 1,
                    Color = Color.White
                };

                itemGrid.Children.Add(lineSep);
                
                historyStack.Children.Add(itemGrid);
            }
            
            // Shown only when the user has no registrations, in which case the grouping loop added
            // no rows.
            if (simInscritos.Count == 0)
            {
                var itemGrid = new Grid()
                {
                    HorizontalOptions = LayoutOptions.Fill
                };

                var noEnsayosLabel = new Label()
                {
                    Text = "No hay simulacros inscritos.",
                    TextColor = Color.White,
                    Margin = new Thickness(0, 5),
                    LineBreakMode = LineBreakMode.WordWrap,
                    FontSize = 14,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };

                itemGrid.Children.Add(noEnsayosLabel);
                
                historyStack.Children.Add(itemGrid);
            }
        }

        /// <summary>
        /// Declared async void, so callers cannot await it. Its effects show up once the API
        /// answers: a loading screen covers the view while the request runs, and every path hides
        /// it again.
        /// </summary>
        private async void updateSimInscritos()
        {
            App.rootFrame.showLoadingScreen("Cargando...");
            
            var querySimInscritos = await App.apiHelper.GetSimInscritos(actualRut);

            // A successful response without an object is treated as an error, so a null list never
            // reaches the grouping below.
            if (!querySimInscritos.IsSuccess || querySimInscritos.Object == null)
            {
                // The alert shows the response code in parentheses followed by the message, for
                // example "(500) <message>". On failure the stored list and the current history
                // rows are left unchanged.
                await App.rootFrame.DisplayAlert("Error:", String.Format("({0}) {1}", querySimInscritos.RespCode, querySimInscritos.RespMsg), "Aceptar");
                App.rootFrame.hideLoadingScreen();
                return;
            }

            // Replaces the stored list. Only the history list is rebuilt from it; the joined state
            // of the rows in rendirStack comes from their own handlers.
            simInscritos = querySimInscritos.Object;
            
            // Clears the old history rows first, so the rebuilt list has no duplicates.
            historyStack.Children.Clear();
            
            // Repeats the history-row building of Loaded with the new data, including the detail
            // popup on each row.
            foreach (var simHistoryList in simInscritos.GroupBy(u => u.areaId).Select(grp => grp.ToList()).ToList())
            {
                var itemGrid = new Grid()
                {
                    HorizontalOptions = LayoutOptions.Fill
                };

                var areaNameLabel = new Label()
                {
                    Text = simHistoryList[0].areaName,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = CommonFunctions.GetMateColorByName(simHistoryList[0].areaName),
                    Margin = new Thickness(5),
                    FontSize = 14,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };
                itemGrid.Children.Add(areaNameLabel, 0, 0);

                var selectButton = new TouchBox()
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill
                };
                
                itemGrid.Children.Add(selectButton);
                
                selectButton.Click += (e, s) =>
                {
                    simHistoryFrameTitle.Text = String.Format("Simulacros inscritos de {0}", simHistoryList[0].areaName);
                    
                    foreach (var inscrito in simHistoryList)
                    {
                        var historyGrid = new Grid()
                        {
                            HorizontalOptions = LayoutOptions.Fill,
                            VerticalOptions = LayoutOptions.Fill,
                            ColumnDefinitions = new ColumnDefinitionCollection
                            {
                                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                                new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                            }
                        };
                        
                        var areaName = new Label()
                        {
                            Text = inscrito.pruebaName,
                            TextColor = Color.Black,
                            FontAttributes = FontAttributes.Bold,
                            Margin = new Thickness(5, 5, 0, 5),
                            FontSize = 14,
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.Center
                        };
                        
                        historyGrid.Children.Add(areaName, 0, 0);
                        
                        var dateString = inscrito.fecha.Day + " de " + CommonFunctions.GetMonthNameEs(inscrito.fecha.Month) + " de " + inscrito.horaInicio.ToString("hh\\:mm") + "-" + inscrito.horaTermino.ToString("hh\\:mm");
                        
                        var date = new Label()
                        {
                            Text = dateString,
                            TextColor = Color.Black,
                            Margin = new Thickness(0, 5),
                            FontSize = 14,
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.Center
                        };
                        
                        historyGrid.Children.Add(date, 1, 0);
                        
                        var sala = new Label()
                        {
                            Text = "Sala " + inscrito.sala,
                            TextColor = Color.Black,
                            Margin = new Thickness(0, 5, 5, 5),
                            FontSize = 14,
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.Center
                        };
                        
                        historyGrid.Children.Add(sala, 2, 0);
                        
                        var lineSep = new BoxView()
                        {
                            HorizontalOptions = LayoutOptions.Fill,
                            VerticalOptions = LayoutOptions.End,
                            HeightRequest = 1,
                            Color = Color.Black
                        };
                        
                        Grid.SetColumnSpan(lineSep, 3);
                        historyGrid.Children.Add(lineSep);

                        simHistoryStack.Children.Add(historyGrid);
                    }

                    simHistoryFrame.IsVisible = true;
                    contentBlock.IsVisible = true;
                    ensayosContent.Opacity = 0.5;
                };
                
                var lineSep2 = new BoxView()
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.End,
                    HeightRequest = 1,
                    Color = Color.White
                };

                itemGrid.Children.Add(lineSep2);
                
                historyStack.Children.Add(itemGrid);
            }
            
            // A user who left their last test gets the empty-list text in place of the cleared
            // rows.
            if (simInscritos.Count == 0)
            {
                var itemGrid = new Grid()
                {
                    HorizontalOptions = LayoutOptions.Fill
                };

                var noEnsayosLabel = new Label()
                {
                    Text = "No hay simulacros inscritos.",
                    TextColor = Color.White,
                    Margin = new Thickness(0, 5),
                    LineBreakMode = LineBreakMode.WordWrap,
                    FontSize = 14,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };

                itemGrid.Children.Add(noEnsayosLabel);
                
                historyStack.Children.Add(itemGrid);
            }
            
            App.rootFrame.hideLoadingScreen();
        }
        
        /// <summary>
        /// The arrows are set from the container's visibility before the flip. Example: if the
        /// container was visible, the close arrow becomes visible, the open arrow is hidden and the
        /// container is hidden.
        /// </summary>
        private void rendirToggle_Clicked(object sender, EventArgs e)
        {
            rendirCloseArrow.IsVisible = rendirContainer.IsVisible;
            rendirOpenArrow.IsVisible = !rendirCloseArrow.IsVisible;
            rendirContainer.IsVisible = !rendirContainer.IsVisible;
        }

        private void simHistoryClose_Clicked(object sender, EventArgs e)
        {
            // Removing the rows here lets the next area tap start from an empty popup.
            simHistoryStack.Children.Clear();
            simHistoryFrame.IsVisible = false;
            contentBlock.IsVisible = false;
            ensayosContent.Opacity = 1;
        }
        
        /// <summary>
        /// Same toggle as rendirToggle_Clicked, applied to the history arrows and container.
        /// </summary>
        private void historyToggle_Clicked(object sender, EventArgs e)
        {
            historyCloseArrow.IsVisible = historyContainer.IsVisible;
            historyOpenArrow.IsVisible = !historyCloseArrow.IsVisible;
            historyContainer.IsVisible = !historyContainer.IsVisible;
        }
        
        private void LogrosLink_Clicked(object sender, EventArgs e)
        {
            App.rootFrame.navigate(new Views.Primary.Logros(actualRut, true, ""));
        }

        /// <summary>
        /// Raised once per successful join with the chosen pruebaId. Its handlers are the per-slot
        /// closures added when a row opened the picker, so only rows of the currently open picker
        /// listen.
        /// </summary>
        private event EventHandler<int> EnsayoInscrited;

        /// <summary>
        /// Does nothing while no slot is picked. Because OK is only enabled after a slot tap, the
        /// -1 check is a second guard.
        /// </summary>
        private async void selectPruebaOk_Clicked(object sender, EventArgs e)
        {
            if (selectedPruebaId != -1)
            {
                var querySetEnsayo = await App.apiHelper.SetSimInscripcion(actualRut, selectedPruebaId, 1);
            
                if (querySetEnsayo.IsSuccess)
                {
                    await App.rootFrame.DisplayAlert("Listo", "Se ha inscrito correctamente al ensayo.", "Aceptar");
                
                    // The matching slot handler updates its row and starts updateSimInscritos.
                    // Setting the event to null right after means no handler from this picker can
                    // run again on a later join.
                    EnsayoInscrited?.Invoke(this, selectedPruebaId);
                    EnsayoInscrited = null;
    
                    // The picker content is built fresh each time a row opens it, so it is dropped
                    // here along with the selection.
                    selectDayStack.Children.Clear();
                    selectHourGrid.Children.Clear();
    
                    selectedPruebaId = -1;
                
                    selectPruebaFrame.IsVisible = false;
                    contentBlock.IsVisible = false;
                    ensayosContent.Opacity = 1;
                }
                else
                {
                    // On failure the popup, its content and the chosen slot all stay as they were,
                    // so OK can be tapped again.
                    await App.rootFrame.DisplayAlert("Error", "Ha ocurrido un error al tratar de inscribirse al ensayo:\n" + querySetEnsayo.RespMsg, "Aceptar");
                }
            }
        }

        /// <summary>
        /// Closing without joining removes the handlers this opening added to EnsayoInscrited.
        /// Otherwise a later join through another row could match and change this row as well.
        /// </summary>
        private void selectPruebaCancel_Clicked(object sender, EventArgs e)
        {
            EnsayoInscrited = null;
            selectDayStack.Children.Clear();
            selectHourGrid.Children.Clear();
            selectedPruebaId = -1;
            
            selectPruebaFrame.IsVisible = false;
            contentBlock.IsVisible = false;
            ensayosContent.Opacity = 1;
        }
    }
}
