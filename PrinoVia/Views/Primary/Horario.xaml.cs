/*
 * Adds one schedule tab per child of App.thisUser, titled with the child's name up to its first
 * space. Each tab holds a HorarioContentView built from the child's RUT. No awaits run, so the
 * loading screen is shown and hidden within the same call.
 */
using System;
using PrinoVia.Core;
using PrinoVia.Core.CustomRenderers;
using PrinoVia.Views.Secondary;
using Xamarin.Forms;

namespace PrinoVia.Views.Primary
{
    public partial class Horario : ContentView
    {
        public Horario()
        {
            InitializeComponent();
            Loaded();
        }

        public void Loaded()
        {
            actualMonthLabel.Text = CommonFunctions.GetMonthNameEs(DateTime.Today.Month) + " " + DateTime.Today.Year;

            App.rootFrame.showLoadingScreen("Cargando...");
            foreach (Children child in App.thisUser.childrenList)
            {
                horarioTabbedView.childrens.Add(new TabbedViewContent()
                {
                    title = child.nombre.Substring(0, child.nombre.IndexOf(' ')),
                    content = new HorarioContentView(child.rut)
                });
            }
            App.rootFrame.hideLoadingScreen();
        }
    }
}
