/*
 * Builds one tab per child of App.thisUser, each holding the simulation-test details fetched from
 * the API for that child's RUT. Children are fetched one after another behind a loading screen.
 * Every failure shows an alert and is counted. If the count equals the number of children, the
 * view navigates back.
 */
using System;
using PrinoVia.Core;
using PrinoVia.Views.Secondary;
using Xamarin.Forms;

namespace PrinoVia.Views.Primary
{
    public partial class Ensayos : ContentView
    {
        public Ensayos()
        {
            InitializeComponent();
            Loaded();
        }
        /// <summary>
        /// Loaded is async void and is started from the constructor, so the view is returned before
        /// the tabs arrive.
        /// </summary>
        public async void Loaded()
        {
            int errorAmount = 0;
            App.rootFrame.showLoadingScreen("Cargando...");
            foreach (Children child in App.thisUser.childrenList)
            {
                var result = await App.apiHelper.GetSimPackage(child.rut);
                if (result.IsSuccess)
                {
                    ensayosTabbedView.childrens.Add(new Core.CustomRenderers.TabbedViewContent()
                    {
                        title = child.nombre.Substring(0, child.nombre.IndexOf(' ')),

                        content = new EnsayosDetails(
                            result.Object1,
                            result.Object2,
                            result.Object3,
                            child.rut)
                    });
                }
                else
                {
                    await (App.rootFrame.DisplayAlert(
                        "Error:",
                        $"({result.RespCode}) {result.RespMsg}",
                        "Aceptar"));
                    errorAmount += 1;
                }
            }
            App.rootFrame.hideLoadingScreen();
            // With two children and one failure the view stays open with one tab. With an empty
            // child list the counts are both 0, so the view also navigates back.
            if (errorAmount == App.thisUser.childrenList.Count)
            {
                App.rootFrame.goBack();
            }
        }
    }
}
