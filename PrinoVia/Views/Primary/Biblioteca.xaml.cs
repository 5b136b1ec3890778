/*
 * Builds a hard-coded library screen of downloadable books, grouped by subject code into
 * collapsible sections. The constructor fills the XAML-defined elements once. A header shows the
 * current month and year. Each group gets a coloured header row whose touch area toggles the
 * group's list and swaps its arrow icon. Each book row inside opens its URL with the device's
 * handler.
 */
using PrinoVia.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrinoVia.Views.Primary
{
    public partial class Biblioteca : ContentView
    {

        /// <summary>
        /// Source list for the whole screen. Order matters: groups appear in the order each code
        /// first occurs here, and books keep this order inside their group.
        /// </summary>
        List<LibroBiblioteca> libroList = new List<LibroBiblioteca>
        {

            new LibroBiblioteca
            {
                // materiaCode is both the grouping key and the key for the header colour. Only the
                // first book of a group supplies the header's materiaName.
                materiaCode = "LENG.",
                materiaName = "Lenguaje",
                titulo = "Libro Lenguaje",
                url = "http://portal.library.example/Libros_2018/Libro%20Lenguaje%20completo%202018.pdf"
            },

            new LibroBiblioteca
            {
                materiaCode = "MAT.",
                materiaName = "Matemáticas",
                titulo = "Libro Matemáticas",
                url = "http://portal.library.example/Libros_2018/MATEMATICA_2018.pdf"
            },

            new LibroBiblioteca
            {
                materiaCode = "QUIM.",
                materiaName = "Química",
                titulo = "Libro Química",
                url = "http://portal.library.example/Libros_2018/LIBRO%20QU%C3%8DMICA%20completo%202018.pdf"
            },

            new LibroBiblioteca
            {
                materiaCode = "BIO.",
                materiaName = "Biología",
                titulo = "Libro Biología",
                url = "http://portal.library.example/Libros_2018/LIBRO%20BIOLOG%C3%8DA%20completo%202018.pdf"
            },

            new LibroBiblioteca
            {
                materiaCode = "FISC.",
                materiaName = "Física",
                titulo = "Libro Física",
                url = "http://portal.library.example/Libros_2018/LIBRO%20F%C3%8DSICA%20completo%202018.pdf"
            },

            new LibroBiblioteca
            {
                materiaCode = "HIST.",
                materiaName = "Historia",
                titulo = "Historia Tomo I",
                url = "http://portal.library.example/Libros_2018/LIBRO%20HISTORIA%20TOMO%20I.pdf"
            },

            new LibroBiblioteca
            {
                materiaCode = "HIST.",
                materiaName = "Historia",
                titulo = "Historia Tomo II",
                url = "http://portal.library.example/Libros_2018/LIBRO%20HISTORIA%20TOMO%20II.pdf"
            }
        };

        /// <summary>
        /// InitializeComponent must run first, because Loaded writes to actualMonthLabel and
        /// ramosStack, which it creates.
        /// </summary>
        public Biblioteca()
        {
            InitializeComponent();
            Loaded();
        }

        /// <summary>
        /// Appends to ramosStack without clearing it, so a second call would add every group again
        /// below the first set.
        /// </summary>
        public void Loaded()
        {
            // Joins the Spanish month name from CommonFunctions with the year, separated by a
            // space.
            actualMonthLabel.Text = CommonFunctions.GetMonthNameEs(DateTime.Today.Month) + " " + DateTime.Today.Year;
            
            // GroupBy keeps first-occurrence order, so the seven books make six groups: five
            // single-book groups, then one "HIST." group holding both Historia volumes. No group
            // is ever empty, so objectList[0] below is always valid.
            foreach (var objectList in libroList.GroupBy(u => u.materiaCode).Select(grp => grp.ToList()).ToList())
            {
                // Row 0 is the fixed 45-unit header. Row 1 is Auto-sized, so it takes no space
                // while the book list in it is hidden.
                Grid ramoContainerGrid = new Grid { VerticalOptions = LayoutOptions.Start, RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition { Height = new GridLength( 45 )},
                    new RowDefinition { Height = GridLength.Auto }
                }};

                // Uses the group's first code for the colour, which is the same code every book in
                // the group shares.
                Grid openerGrid = new Grid
                {
                    BackgroundColor = CommonFunctions.GetMateBGColorByName(objectList[ 0 ].materiaCode),
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star },
                    },
                };
                Grid.SetRow ( openerGrid , 0 );

                // The down and right arrows sit in the same cell and only one is visible at a
                // time. Groups start collapsed, so this one starts hidden.
                var ramoOpenArrow = new Core.CustomRenderers.UniversalImage
                {
                    UniversalSource = "Images/Menu/arrow_down.png",
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness( 10 , 0 ),
                    IsVisible = false
                };
                Grid.SetColumn ( ramoOpenArrow , 0 );
                openerGrid.Children.Add ( ramoOpenArrow );

                var ramoCloseArrow = new Core.CustomRenderers.UniversalImage
                {
                    UniversalSource = "Images/Menu/arrow_right.png",
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness( 10 , 0 ),
                    IsVisible = true
                };
                Grid.SetColumn ( ramoCloseArrow , 0 );
                openerGrid.Children.Add ( ramoCloseArrow );

                var ramoNameLabel = new Label
                {
                    Text = objectList[ 0 ].materiaName,
                    TextColor = Color.White,
                    FontSize = 16,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start
                };
                Grid.SetColumn ( ramoNameLabel , 1 );
                openerGrid.Children.Add ( ramoNameLabel );

                // Added after the arrows and the label and spanning both columns, so it lies on
                // top and catches taps anywhere on the header.
                var openerTouch = new Core.CustomRenderers.TouchBox
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill
                };
                Grid.SetColumnSpan ( openerTouch , 2 );
                openerGrid.Children.Add ( openerTouch );

                ramoContainerGrid.Children.Add ( openerGrid );

                // Starts hidden to match the right-arrow state above.
                var ramoContainer = new StackLayout { IsVisible = false };
                Grid.SetRow ( ramoContainer , 1 );
                ramoContainerGrid.Children.Add ( ramoContainer );

                openerTouch.Click += ( object e , EventArgs s ) =>
                {
                    // The arrows are updated from the container's state before it flips. For
                    // example, if the list is open (true), the right arrow becomes visible and the
                    // down arrow hidden, and then the next line closes the list.
                    ramoCloseArrow.IsVisible = ramoContainer.IsVisible; ramoOpenArrow.IsVisible = !ramoCloseArrow.IsVisible;
                    ramoContainer.IsVisible = !ramoContainer.IsVisible;
                };

                foreach (var libro in objectList)
                {
                    var currBibGrid = new Grid
                    {
                        HorizontalOptions = LayoutOptions.Fill
                    };

                    // The title label and the touch box share the grid's single cell. The box is
                    // added second so it lies over the label.
                    var currAsigLabel = new Label {
                        Text = libro.titulo,
                        TextColor = Color.White,
                        FontSize = 14,
                        FontAttributes = FontAttributes.Bold,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        Margin = new Thickness(5)
                    };
                    currBibGrid.Children.Add ( currAsigLabel );

                    var bibliotecaTBox = new Core.CustomRenderers.TouchBox
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.Fill,
                    };
                    currBibGrid.Children.Add ( bibliotecaTBox );

                    // The lambda captures this iteration's libro, so each row opens its own book.
                    // A URL that Uri cannot parse throws at tap time.
                    bibliotecaTBox.Click += ( object e , EventArgs s ) =>
                    {
                        Device.OpenUri ( new Uri ( libro.url ) );
                    };

                    // A 1-unit white line pinned to the bottom of the row, separating consecutive
                    // books.
                    var currLine = new BoxView
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.End,
                        Color = Color.White,
                        HeightRequest = 1
                    };
                    currBibGrid.Children.Add ( currLine );

                    ramoContainer.Children.Add ( currBibGrid );
                }

                // Groups are stacked in the same order produced by the grouping above.
                ramosStack.Children.Add ( ramoContainerGrid );
            }
        }
    }
}
