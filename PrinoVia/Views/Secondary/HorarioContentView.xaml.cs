/*
 * Builds one student's weekly class timetable. Loaded first writes Monday-to-Saturday headers with
 * day-of-month numbers and highlights today. It then fetches the student's classes and fills
 * horarioGridContainer with seven columns: nine block time ranges in column 0 and, in columns 1 to
 * 6, a colored, labeled cell wherever a class matches that day and block. The constructor stores
 * the rut and starts Loaded without awaiting it.
 */
using System;
using System.Collections.Generic;
using PrinoVia.Core;
using static PrinoVia.Core.ApiHelper;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrinoVia.Views.Secondary
{
	public partial class HorarioContentView : ContentView
	{
		public string actualRut = "";
		/// <summary>
		/// Start and end times per block, indexed by block number minus one; only the first nine
		/// end times are read.
		/// </summary>
		string[] horarioInicioArray = { "8:30", "10:00", "11:30", "13:00", "14:30", "16:00", "17:30", "19:00", "20:30"};
		string[] horarioFinArray = { "9:50", "11:20", "12:50", "14:20", "15:50", "17:20", "18:50", "20:20", "21:50", "23:20"};
		string[] weekDays = { "LUN", "MAR", "MIE", "JUE", "VIE", "SAB" };

		public HorarioContentView (string newRut)
		{
			InitializeComponent ();
			actualRut = newRut;
			Loaded ();
		}

		public async void Loaded()
		{
			int beginDay = 0;
			DateTime beginFromDateTime = DateTime.Now;
			DayOfWeek beginFromDayOfWeek = beginFromDateTime.DayOfWeek;
			DateTime lastMonday;
			// On Sunday (DayOfWeek 0) the shown week starts tomorrow; otherwise it steps back
			// DayOfWeek minus one days, so Thursday (4) goes back 3 days to Monday.
			if ((int)beginFromDayOfWeek <= 0) {
				lastMonday = DateTime.Now.AddDays(1);
				beginDay = lastMonday.Day;
			} else {
				int decrement = (int)beginFromDayOfWeek - 1;
				if (decrement < 0)
					decrement += 7;
				lastMonday = DateTime.Now.AddDays(-decrement);
				beginDay = lastMonday.Day;
			}
			var lastDayOfMonth = DateTime.DaysInMonth(lastMonday.Year, lastMonday.Month);
			Label[] weekDayLabels = { lunLabel, marLabel, mieLabel, jueLabel, vieLabel, sabLabel };
			for (int i = 0; i < 6; i++) {
				int actualDay = 0;
				// Day numbers wrap using the Monday's month length, so Monday 29 in a 30-day month
				// yields 29, 30, 1, 2, 3, 4.
				if ((beginDay + i) <= lastDayOfMonth)
					actualDay = beginDay + i;
				else
					actualDay = (beginDay + i) - lastDayOfMonth;
				weekDayLabels [i].Text = weekDays [i] + " " + actualDay.ToString ();	
				// Only the day number is compared, not the month.
				if (actualDay == DateTime.Now.Day)
					weekDayLabels [i].TextColor = Color.FromHex ("#ffe03b");
				else
					weekDayLabels [i].TextColor = Color.White;
			}
			var horarioData = await App.apiHelper.GetHorario (actualRut);
			List<HorarioClass> actualHorarioData;
			// A null result becomes an empty list, so the grid is still drawn with empty cells.
			if (horarioData.Object == null) {
				actualHorarioData = new List<HorarioClass> ();
			} else {
				actualHorarioData = horarioData.Object;
			}
			// The column index equals day, and days 1 to 6 are matched against the API's dayId.
			for (int day = 0; day <= 6; day++) {
				var newGridContainer = new StackLayout ();
				for (int bloque = 1; bloque <= 9; bloque++) {
					var dayGrid = new Grid ();
					dayGrid.HorizontalOptions = LayoutOptions.Fill;
					dayGrid.VerticalOptions = LayoutOptions.Fill;
					dayGrid.HeightRequest = 55;
					newGridContainer.Children.Add (dayGrid);
					if (day == 0) {
						var dayName = new Label () {
							Text = horarioInicioArray[bloque-1] + " - " + horarioFinArray[bloque - 1],
							FontFamily = "Arial",
							FontAttributes = FontAttributes.Bold,
							HorizontalOptions = LayoutOptions.Center,
							VerticalOptions = LayoutOptions.Center,
							TextColor = Color.White
						};
						dayGrid.Children.Add (dayName);
						var newBox = new BoxView {
							HorizontalOptions = LayoutOptions.Fill,
							HeightRequest = 1,
							Color = Color.Transparent
						};
						// A transparent 1-unit spacer keeps the legend rows aligned with the white
						// separators in the day columns.
						newGridContainer.Children.Add (newBox);
					} else {
						// Find returns the first class with this day and block, so any duplicate
						// is not shown.
						var actualClass = actualHorarioData.Find (clase => clase.dayId == day && clase.blockId == bloque);
						if (actualClass != null) {
							var dayName = new Label () {
								Text = actualClass.areaName,
								FontFamily = "Arial",
								FontAttributes = FontAttributes.Bold,
								HorizontalOptions = LayoutOptions.Center,
								VerticalOptions = LayoutOptions.Center,
								TextColor = Color.White
							};
							dayGrid.Children.Add (dayName);
							dayGrid.BackgroundColor = CommonFunctions.GetMateBGColorByName (actualClass.areaName);
						}
						var newBox = new BoxView {
							HorizontalOptions = LayoutOptions.Fill,
							HeightRequest = 1,
							Color = Color.White
						};
						newGridContainer.Children.Add (newBox);
					}
				}
				var fillerBox = new BoxView {
					HorizontalOptions = LayoutOptions.Fill,
					HeightRequest = 5,
					Color = Color.Transparent
				};
				newGridContainer.Children.Add (fillerBox);
				Grid.SetColumn (newGridContainer, day);
				horarioGridContainer.Children.Add (newGridContainer);
			}
		}
	}
}
