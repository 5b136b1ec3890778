/*
 * Shows a student's scores in one subject. The constructor stores the subject and starts Loaded,
 * which fills the header labels and asks App.apiHelper for the current user's results in that
 * subject. On success it shows their truncated average and adds one three-column row per result to
 * noteAvanceStack; otherwise it alerts and navigates back.
 */
using System;
using System.Linq;
using PrinoVia.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrinoVia.Views.Secondary
{
	public partial class ExtendedAvanceViewer : ContentView
	{
		/// <summary>
		/// Set once by the constructor; used both in the title and as the API filter.
		/// </summary>
		public string actualMateria = "";
		public ExtendedAvanceViewer (string materia)
		{
			InitializeComponent ();
			actualMateria = materia;
			// Loaded is async void, so the constructor returns before the request ends and the
			// labels fill in later.
			this.Loaded ();
		}

		public async void Loaded()
		{
			logrosTitle.Text = string.Format("Logros en {0}", actualMateria);
			actualMonthLabel.Text = CommonFunctions.GetMonthNameEs(DateTime.Today.Month) + " " + (DateTime.Today.Year);
			var logros = await App.apiHelper.GetAvanceByMateria(App.thisUser.rut, actualMateria);
			if (logros.IsSuccess && logros.Object != null)
			{
				var logrosList = logros.Object;
				// The cast truncates the mean toward zero, so scores 5 and 6 average 5.5 and show
				// as 5.
				avgNumberLabel.Text = ((int)logrosList.Average(item => item.puntaje)).ToString();
				foreach (var item in logrosList)
				{
					Grid mainDataGrid = new Grid
					{
						HorizontalOptions = LayoutOptions.Fill,
						VerticalOptions = LayoutOptions.Fill
					};
					mainDataGrid.ColumnDefinitions = new ColumnDefinitionCollection();
					// Three equal star columns hold the test id, the correction date and the
					// score.
					for (var i = 0; i < 3; i++) {
						var newColumn = new ColumnDefinition();
						newColumn.Width = new GridLength (1, GridUnitType.Star);
						mainDataGrid.ColumnDefinitions.Add (newColumn);
					}
					var pruebaIdLabel = new Label {
						Text = item.pruebaId.ToString(),
						TextColor = Color.White,
						Margin = new Thickness (5, 5, 0, 5),
						FontSize = 14,
						HorizontalOptions = LayoutOptions.Start,
						VerticalOptions = LayoutOptions.Center
					};
					Grid.SetColumn (pruebaIdLabel, 0);
					mainDataGrid.Children.Add (pruebaIdLabel);
					var fechaLabel = new Label {
						Text = item.fechaCorreccion.ToString("dd/MM/yyyy"),
						TextColor = Color.White,
						Margin = new Thickness (0, 5),
						FontSize = 14,
						HorizontalOptions = LayoutOptions.Start,
						VerticalOptions = LayoutOptions.Center
					};
					Grid.SetColumn (fechaLabel, 1);
					mainDataGrid.Children.Add (fechaLabel);
					var puntajeLabel = new Label {
						Text = item.puntaje.ToString(),
						TextColor = Color.White,
						Margin = new Thickness (0, 5, 5, 5),
						FontAttributes = FontAttributes.Bold,
						FontSize = 14,
						HorizontalOptions = LayoutOptions.Start,
						VerticalOptions = LayoutOptions.Center
					};
					Grid.SetColumn (puntajeLabel, 2);
					mainDataGrid.Children.Add (puntajeLabel);
					var bottomBorderBoxView = new BoxView {
						HorizontalOptions = LayoutOptions.Fill,
						VerticalOptions = LayoutOptions.End,
						Color = Color.White,
						HeightRequest = 1
					};
					// The 1-unit white line spans all three columns at the grid's bottom edge and
					// separates the rows.
					Grid.SetColumnSpan (bottomBorderBoxView, 3);
					mainDataGrid.Children.Add (bottomBorderBoxView);
					noteAvanceStack.Children.Add (mainDataGrid);
				}
			}
			else
			{
				// The alert is awaited, so the view navigates back only after the user dismisses
				// it.
				await App.rootFrame.DisplayAlert("Error:", String.Format("({0}) {1}", logros.RespCode, logros.RespMsg), "Aceptar");
				App.rootFrame.goBack ();
			}
		}
	}
}
