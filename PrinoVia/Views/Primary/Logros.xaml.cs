/*
 * Shows achievement tabs in one of two modes chosen at construction: one tab per child of
 * App.thisUser, or a single tab for a given RUT and title. The constructor stores its arguments in
 * fields before calling Loaded, which reads them to pick the mode.
 */
using System;
using PrinoVia.Core;
using PrinoVia.Core.CustomRenderers;
using PrinoVia.Views.Secondary;
using Xamarin.Forms;

namespace PrinoVia.Views.Primary
{
    public partial class Logros : ContentView
    {
        /// <summary>
        /// Used only when generalView is false. In general mode every child's own RUT is used
        /// instead.
        /// </summary>
        string actualRut = "";
        bool generalView = true;
        /// <summary>
        /// Becomes the single tab's title in specific mode. It defaults to "", which gives an
        /// untitled tab.
        /// </summary>
        string specificName = "";

        public Logros(string newRut, bool newGeneralView = true, string newSpecificName = "")
        {
            InitializeComponent();
            actualRut = newRut;
            generalView = newGeneralView;
            specificName = newSpecificName;
            Loaded();
        }

        public void Loaded()
        {
            actualMonthLabel.Text = CommonFunctions.GetMonthNameEs(DateTime.Today.Month) + " " + DateTime.Today.Year;
            if (generalView)
            {
                App.rootFrame.showLoadingScreen("Cargando...");
                foreach (Children child in App.thisUser.childrenList)
                {
                    logrosTabbedView.childrens.Add(new TabbedViewContent()
                    {
                        title = child.nombre.Substring(0, child.nombre.IndexOf(' ')),
                        content = new LogrosContentView(child.rut)
                    });
                }
                App.rootFrame.hideLoadingScreen();
            }
            else
            {
                // Specific mode adds its one tab without the loading screen.
                logrosTabbedView.childrens.Add(new TabbedViewContent()
                {
                    title = specificName,
                    content = new LogrosContentView(actualRut)
                });
            }
        }
    }
}
