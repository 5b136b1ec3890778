/*
 * Builds the home screen from the user's profiles and fills its two counters. Loaded merges every
 * profile's actions by action id and lays them out in ascending id order, as two-column small
 * tiles or full-width rows. It also refills RootFrame's shared menu list with the actions' menu
 * grids. It then fetches the progress summary and the notification list and writes them into the
 * static labels ensayoLabel and notificacionesLabel when those are set. The summary is kept in
 * mainAvanceResume.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrinoVia.Core;
using static PrinoVia.Core.ApiHelper;
using PrinoVia.Core.CustomRenderers;
using Xamarin.Forms;

namespace PrinoVia.Views.Primary
{
    public partial class Main : ContentView
    {
        public static UniversalImage assistImage;
        public static Label ensayoLabel;
        public static Label notificacionesLabel;
        public static AvanceResumeClass mainAvanceResume;

        public Main()
        {
            InitializeComponent();
            Loaded();
        }

        public async void Loaded()
        {
            //Una sola vez cada accion, aunque varios perfiles la tengan (la del primer perfil que la muestra)
            SortedDictionary<int, Tuple<int, Grid, Grid, int>> actions = new SortedDictionary<int, Tuple<int, Grid, Grid, int>>();
            foreach (int perfil in App.thisUser.perfilList)
            {
                var profileActions = ProfileCore.getProfileActions(perfil);
                if (profileActions == null)
                    continue;
                foreach (var action in profileActions.Item2)
                {
                    // An entry already held with layout value -1 is replaced by a later profile's
                    // entry for the same id. For example, if profile A gives id 5 with -1 and
                    // profile B gives id 5 with 0, B's tile is used.
                    if (!actions.ContainsKey(action.Item1) || actions[action.Item1].Item4 == -1)
                        actions[action.Item1] = action;
                }
            }

            //Quitar el menu de la sesion anterior, de a uno
            while (RootFrame.hambActionGrids.Count > 0)
            {
                RootFrame.hambActionGrids.RemoveAt(RootFrame.hambActionGrids.Count - 1);
            }

            // Small tiles fill two columns row by row: tile 0 goes to row 0 column 0, tile 1 to
            // row 0 column 1, and tile 4 to row 2 column 0.
            int smallTiles = 0;
            foreach (var action in actions.Values)
            {
                if (action.Item4 == 0)
                {
                    Grid.SetRow(action.Item2, smallTiles / 2);
                    Grid.SetColumn(action.Item2, smallTiles % 2);
                    smallTilesGrid.Children.Add(action.Item2);
                    smallTiles++;
                }
                else if (action.Item4 == 1)
                {
                    wideRowsStack.Children.Add(action.Item2);
                }

                // The menu grid is added whatever the layout value, so an action with -1 or any
                // value other than 0 or 1 is left off the page but can still be in the menu.
                if (action.Item3 != null)
                {
                    RootFrame.hambActionGrids.Add(action.Item3);
                }
            }

            QueryResponse<AvanceResumeClass> avanceResumeResp = await App.apiHelper.GetAvanceResume(App.thisUser.rut);
            if (avanceResumeResp.IsSuccess && avanceResumeResp.Object != null)
            {
                mainAvanceResume = avanceResumeResp.Object;
                if (ensayoLabel != null)
                {
                    int mainPruebasRendidas = mainAvanceResume.pruebasRendidas;
                    int mainTotalPruebas = mainAvanceResume.totalPruebas;
                    // A count of finished tests above the total lifts the total, so 7 done of 5
                    // shows as 7/7.
                    if (mainPruebasRendidas > mainTotalPruebas)
                        mainTotalPruebas = mainPruebasRendidas;

                    ensayoLabel.Text = $"{mainPruebasRendidas}/{mainTotalPruebas}";
                }
            }
            else if (avanceResumeResp.RespCode == -2) // -2: sin datos
            {
                if (ensayoLabel != null)
                    ensayoLabel.Text = "0/0";
            }
            else
            {
                // Any other failure only shows an alert, and the notification query below still
                // runs.
                await App.rootFrame.DisplayAlert("Error:", $"({avanceResumeResp.RespCode}) {avanceResumeResp.RespMsg}", "Aceptar");
            }

            QueryResponse<List<NotiClass>> notiResp = await App.apiHelper.getNotifications(App.thisUser.rut);
            if (notiResp.IsSuccess || notiResp.RespCode == -2) // -2: sin notificaciones
            {
                if (notificacionesLabel != null)
                {
                    // A -2 answer carries no list, so the counter shows 0. Otherwise only entries
                    // with leido false are counted.
                    int unread = notiResp.Object == null ? 0 : notiResp.Object.Count(noti => !noti.leido);
                    notificacionesLabel.Text = unread.ToString();
                }
            }
            else
            {
                await App.rootFrame.DisplayAlert("Error:", $"({notiResp.RespCode}) {notiResp.RespMsg}", "Aceptar");
            }
        }
    }
}
