/*
 * Builds a three-level collapsible list of programs, their areas and their courses, with each
 * course listing its class materials, and lets the user download, open and delete each material's
 * file in a local folder. Loaded runs from the constructor, settles the local folder and fills
 * programaStack with one header per program. Each area row loads its courses through LoadCursos
 * the first time it is expanded, and each course row loads its materials through LoadMateria in
 * the same way. downloadDocFolder and downloadedDocsList are shared by all rows: the folder's file
 * names decide whether a material shows a download icon or an open-and-delete pair, and every
 * action rereads the folder and redraws that row's icons through GetActionGrid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using PrinoVia.Core;
using static PrinoVia.Core.ApiHelper;
using Xamarin.Forms;
using PCLStorage;
using CustomRenderers = PrinoVia.Core.CustomRenderers;

namespace PrinoVia.Views.Primary
{
    /// <summary>
    /// Vista de Materias v2.0
    /// </summary>
    public partial class MateriasV2 : ContentView
    {
        /// <summary>
        /// Carpeta local para descargar documentos de materia
        /// </summary>
        IFolder downloadDocFolder;
        /// <summary>
        /// File names found in downloadDocFolder. A material counts as downloaded when its
        /// NombreArchivo equals one of these exactly, using a case-sensitive string comparison.
        /// LoadMateria appends the folder's names each time a course is expanded, and each open,
        /// delete or download action clears the list and rebuilds it from the folder.
        /// </summary>
        List<string> downloadedDocsList = new List<string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="T:PrinoVia.Views.Primary.MateriasV2"/> class.
        /// </summary>
        public MateriasV2()
        {
            InitializeComponent();
            // Loaded is async void and is not awaited, so the constructor returns at once and the
            // program list appears only after the folder setup and the program request complete.
            Loaded();
        }

        /// <summary>
        /// Sets the month caption, prepares the download folder, then requests the user's programs
        /// and builds one collapsible header per program id. Nothing is added to programaStack when
        /// the request fails or returns no object. The folder step runs first, so downloadDocFolder
        /// is settled before any material row can exist, since those rows only appear after headers
        /// are built and expanded.
        /// </summary>
        public async void Loaded()
        {

            // Caption is the month name from CommonFunctions.GetMonthNameEs, followed by a space
            // and the year of today's date.
            this.actualMonthLabel.Text = CommonFunctions.GetMonthNameEs(DateTime.Today.Month) + " " + DateTime.Today.Year;

            // When the platform check returns true, the folder is nested as Raldarex/materiales
            // under the path from GetSDPath; otherwise it is a docs folder in PCLStorage local
            // storage.
            if ((bool)CommonFunctions.OnPlatform(true, false, false))
            {
                // OpenIfExists lets repeat visits reuse the existing folders instead of failing.
                // Each await replaces downloadDocFolder with the next, deeper folder, so the field
                // only ends at materiales if all three steps succeed.
                try
                {
                    string downloadDocumentsPath = DependencyService.Get<ICommonFunctions>().GetSDPath();
                    downloadDocFolder = await FileSystem.Current.GetFolderFromPathAsync(downloadDocumentsPath);
                    downloadDocFolder = await downloadDocFolder.CreateFolderAsync("Raldarex", CreationCollisionOption.OpenIfExists);
                    downloadDocFolder = await downloadDocFolder.CreateFolderAsync("materiales", CreationCollisionOption.OpenIfExists);
                }
                catch (Exception e)
                {
                    // Any failure leaves downloadDocFolder null, even if earlier steps had set it.
                    // LoadMateria then skips reading downloaded names, and DownloadFile returns
                    // false, so every material shows the download icon and a download attempt ends
                    // in the error alert.
                    downloadDocFolder = null;
                }
            }
            else
            {
                try
                {
                    // On failure the field is reset to null, the same as in the other branch.
                    downloadDocFolder = await FileSystem.Current.LocalStorage.CreateFolderAsync("docs", CreationCollisionOption.OpenIfExists);
                }
                catch (Exception e)
                {
                    downloadDocFolder = null;
                }
            }

            // App.thisUser.rut is sent with each list request in this view; the response must
            // report IsSuccess and carry a non-null Object for any header to be built.
            var programaResponse = await App.apiHelper.GetProgramaList(App.thisUser.rut);
            if (programaResponse.IsSuccess)
            {
                if (programaResponse.Object != null)
                {
                    // GroupBy keeps groups in the order each PrograId first appears, and keeps
                    // items in their original order within each group, so programs and areas
                    // appear in the order the API sent them. Each group's first item supplies the
                    // program name, and every item becomes one area row. For example, items with
                    // PrograId 5, 7, 5 give a group for 5 holding two areas, followed by a group
                    // for 7 holding one.
                    var programaGroups = programaResponse.Object.GroupBy(item => item.PrograId).Select(grp => grp.ToList()).ToList();
                    foreach (var prograGroup in programaGroups)
                    {
                        if (prograGroup.Count == 0) { continue; }

                        // Transparent tap target spanning both columns of prograTop. It is added
                        // to prograTop last, so it sits above the arrows and the title and
                        // receives a tap anywhere on the bar.
                        var prograBaseCell = new CustomRenderers.TouchBox { HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill };
                        Grid.SetColumnSpan(prograBaseCell, 2);


                        // Row 0 is the fixed 45-unit bar. Row 1 sizes to the area container, which
                        // starts hidden, so a collapsed header takes only the bar's height.
                        var prograHeader = new Grid() { VerticalOptions = LayoutOptions.Start };
                        prograHeader.RowDefinitions = new RowDefinitionCollection
                        { 
                            new RowDefinition { Height = new GridLength(45) }, 
                            new RowDefinition { Height = GridLength.Auto } 
                        };

                        Grid prograTop = new Grid();
                        Grid.SetRow(prograTop, 0);
                        prograTop.ColumnDefinitions = new ColumnDefinitionCollection
                        {
                            new ColumnDefinition { Width = GridLength.Auto },
                            new ColumnDefinition { Width = GridLength.Star }
                        };

                        // Both arrows share column 0 and overlap, and only one is visible at a
                        // time: the right arrow while collapsed and the down arrow while expanded.
                        var prograOpenArrow = new CustomRenderers.UniversalImage
                        {
                            UniversalSource = "Images/Menu/arrow_down.png",
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.Center,
                            Margin = new Thickness(10, 0),
                            IsVisible = false
                        };
                        Grid.SetColumn(prograOpenArrow, 0);
                        var prograCloseArrow = new CustomRenderers.UniversalImage
                        {
                            UniversalSource = "Images/Menu/arrow_right.png",
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.Center,
                            Margin = new Thickness(10, 0),
                            IsVisible = true
                        };
                        Grid.SetColumn(prograCloseArrow, 0);

                        var prograTitle = new Label { Text = prograGroup[0].PrograName, TextColor = Color.White, FontAttributes = FontAttributes.Bold, FontSize = 16 };
                        prograTitle.VerticalOptions = LayoutOptions.Center;
                        prograTitle.HorizontalOptions = LayoutOptions.Start;
                        Grid.SetColumn(prograTitle, 1);

                        prograTop.Children.Add(prograOpenArrow);
                        prograTop.Children.Add(prograCloseArrow);
                        prograTop.Children.Add(prograTitle);
                        prograTop.Children.Add(prograBaseCell);

                        prograHeader.Children.Add(prograTop);

                        StackLayout prograContainer = new StackLayout { IsVisible = false, Padding = new Thickness(20, 0) };
                        Grid.SetRow(prograContainer, 1);

                        prograHeader.Children.Add(prograContainer);

                        // The toggle reads the container's current visibility before flipping it.
                        // At the start the container is hidden and the close arrow is visible. A
                        // tap hides the close arrow, shows the open arrow and shows the container;
                        // the next tap reverses all three.
                        prograBaseCell.Click += (object e, EventArgs s) =>
                        {
                            prograCloseArrow.IsVisible = prograContainer.IsVisible;
                            prograOpenArrow.IsVisible = !prograCloseArrow.IsVisible;
                            prograContainer.IsVisible = !prograContainer.IsVisible;
                        };

                        // Each item of the group is one area of the program. The item is captured
                        // by its own tap handler and later passed to LoadCursos, whose request
                        // uses its PrograId and AreaId.
                        foreach (var area in prograGroup)
                        {
                            Grid areaGrid = new Grid { VerticalOptions = LayoutOptions.Start };
                            areaGrid.RowDefinitions = new RowDefinitionCollection { new RowDefinition { Height = new GridLength(45) }, new RowDefinition { Height = GridLength.Auto } };

                            // The bar colour comes from each area item's defaultBgColor, whereas
                            // the program bar sets no colour.
                            Grid areaFirst = new Grid { BackgroundColor = area.defaultBgColor };
                            Grid.SetRow(areaFirst, 0);
                            areaFirst.ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition { Width = GridLength.Star } };

                            var areaOpenArrow = new CustomRenderers.UniversalImage
                            {
                                UniversalSource = "Images/Menu/arrow_down.png",
                                VerticalOptions = LayoutOptions.Center,
                                HorizontalOptions = LayoutOptions.Center,
                                Margin = new Thickness(10, 0),
                                IsVisible = false
                            };
                            Grid.SetColumn(areaOpenArrow, 0);
                            areaFirst.Children.Add(areaOpenArrow);
                            var areaCloseArrow = new CustomRenderers.UniversalImage
                            {
                                UniversalSource = "Images/Menu/arrow_right.png",
                                VerticalOptions = LayoutOptions.Center,
                                HorizontalOptions = LayoutOptions.Center,
                                Margin = new Thickness(10, 0),
                                IsVisible = true
                            };
                            Grid.SetColumn(areaCloseArrow, 0);
                            areaFirst.Children.Add(areaCloseArrow);

                            Label areaTitle = new Label { Text = area.materiaName, TextColor = Color.White, FontAttributes = FontAttributes.Bold, FontSize = 16 };
                            areaTitle.VerticalOptions = LayoutOptions.Center;
                            areaTitle.HorizontalOptions = LayoutOptions.Start;
                            Grid.SetColumn(areaTitle, 1);
                            areaFirst.Children.Add(areaTitle);

                            // Same overlay pattern as the program bar: the touch box is the last
                            // child, so it covers the arrows and the title.
                            var areaTapBox = new CustomRenderers.TouchBox { HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill };
                            Grid.SetColumnSpan(areaTapBox, 2);
                            areaFirst.Children.Add(areaTapBox);

                            areaGrid.Children.Add(areaFirst);

                            //Containers
                            StackLayout areaContainer = new StackLayout { IsVisible = false, Padding = new Thickness(20, 0) };
                            Grid.SetRow(areaContainer, 1);
                            areaGrid.Children.Add(areaContainer);
                            // Arrows and visibility flip before any loading, so the row expands at
                            // once. Courses load only while the container is empty: the first
                            // expand fills it, and later taps just toggle it. If LoadCursos
                            // returns no rows, the container stays empty and the next expand
                            // requests again.
                            areaTapBox.Click += async (object e, EventArgs s) =>
                            {
                                areaCloseArrow.IsVisible = areaContainer.IsVisible;
                                areaOpenArrow.IsVisible = !areaCloseArrow.IsVisible;
                                areaContainer.IsVisible = !areaContainer.IsVisible;
                                if (areaContainer.Children.Count == 0)
                                {
                                    var cursoList = await LoadCursos(area);
                                    foreach (var item in cursoList)
                                    {
                                        areaContainer.Children.Add(item);
                                    }
                                }
                            };
                            // Area rows go into the program's container, which stays hidden until
                            // the program bar is tapped.
                            prograContainer.Children.Add(areaGrid);
                        }

                        // Headers are appended to programaStack in group order, after any children
                        // it already holds.
                        programaStack.Children.Add(prograHeader);
                    }
                }
            }
        }

        /// <summary>
        /// Fetches the courses of one area and returns one collapsible row per course, each with a
        /// materials container that already holds the column header. A loading screen is shown
        /// during the request and hidden before returning. When the request fails or has a null
        /// object, the returned list is empty, and the caller's empty-container check turns that
        /// into a retry on the next expand.
        /// </summary>
        private async Task<List<Grid>> LoadCursos(RaldarexPrograma programa)
        {
            App.rootFrame.showLoadingScreen("Cargando cursos del programa...");
            List<Grid> tapBoxList = new List<Grid>();

            // The area item supplies both the program id and the area id for the request.
            var cursoResponse = await App.apiHelper.GetCursosByPrograma(App.thisUser.rut, programa.PrograId, programa.AreaId);
            if (cursoResponse.IsSuccess)
            {
                if (cursoResponse.Object != null)
                {
                    foreach (var curso in cursoResponse.Object)
                    {
                        // Called before the row is built and before the tap handler can pass curso
                        // to LoadMateria, which reads curso.PrograId, curso.AreaId and
                        // curso.TipoId.
                        curso.AddBase(programa);

                        Grid frameGrid = new Grid { VerticalOptions = LayoutOptions.Start };

                        frameGrid.RowDefinitions = new RowDefinitionCollection
                        {
                            new RowDefinition { Height = new GridLength(45) },
                            new RowDefinition { Height = GridLength.Auto }
                        };

                        Grid frameFirst = new Grid { BackgroundColor = curso.defaultBgColor };
                        Grid.SetRow(frameFirst, 0);

                        frameFirst.ColumnDefinitions = new ColumnDefinitionCollection
                        {
                            new ColumnDefinition { Width = GridLength.Auto },
                            new ColumnDefinition { Width = GridLength.Star }
                        };

                        var cursoOpenArrow = new CustomRenderers.UniversalImage
                        {
                            UniversalSource = "Images/Menu/arrow_down.png",
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.Center,
                            Margin = new Thickness(10, 0),
                            IsVisible = false
                        };
                        Grid.SetColumn(cursoOpenArrow, 0);
                        frameFirst.Children.Add(cursoOpenArrow);
                        var cursoCloseArrow = new CustomRenderers.UniversalImage
                        {
                            UniversalSource = "Images/Menu/arrow_right.png",
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.Center,
                            Margin = new Thickness(10, 0),
                            IsVisible = true
                        };
                        Grid.SetColumn(cursoCloseArrow, 0);
                        frameFirst.Children.Add(cursoCloseArrow);

                        // The title shows the course name with its block in parentheses; for
                        // example, a name "Algebra" with block "B" reads "Algebra (B)".
                        Label cursoMateriaLabel = new Label
                        {
                            Text = string.Format("{0} ({1})", curso.CursoName, curso.CursoBloque),
                            TextColor = Color.White,
                            FontAttributes = FontAttributes.Bold,
                            FontSize = 16
                        };
                        cursoMateriaLabel.VerticalOptions = LayoutOptions.Center;
                        cursoMateriaLabel.HorizontalOptions = LayoutOptions.Start;
                        Grid.SetColumn(cursoMateriaLabel, 1);
                        frameFirst.Children.Add(cursoMateriaLabel);

                        var cursoTapBox = new CustomRenderers.TouchBox { HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill };
                        Grid.SetColumnSpan(cursoTapBox, 2);
                        frameFirst.Children.Add(cursoTapBox);

                        frameGrid.Children.Add(frameFirst);

                        //Containers
                        StackLayout cursoContainer = new StackLayout { IsVisible = false, Padding = new Thickness(20, 0) };

                        Grid.SetRow(cursoContainer, 1);
                        frameGrid.Children.Add(cursoContainer);
                        // Same toggle as the area rows. The container starts with the column
                        // header as its only child, so a count of one or less means no materials
                        // have been added yet. After a load that adds four materials the count is
                        // five, and later taps only toggle. A load that adds none leaves the count
                        // at one, so the next expand tries again.
                        cursoTapBox.Click += async (object e, EventArgs s) =>
                        {
                            cursoCloseArrow.IsVisible = cursoContainer.IsVisible;
                            cursoOpenArrow.IsVisible = !cursoCloseArrow.IsVisible;
                            cursoContainer.IsVisible = !cursoContainer.IsVisible;
                            if (cursoContainer.Children.Count <= 1)
                            {
                                //Cargamos materias de curso
                                var materiaList = await LoadMateria(curso);
                                foreach (var item in materiaList)
                                {
                                    cursoContainer.Children.Add(item);
                                }
                            }
                        };

                        //Encabezado de materias
                        Grid materiaHeader = new Grid { BackgroundColor = Color.FromHex("#3383c3"), HorizontalOptions = LayoutOptions.Fill };
                        // Column widths match the material rows built in LoadMateria, so the
                        // header labels line up with each row's cells. The two star columns split
                        // what remains after the fixed 70-unit action column in a 1:2 ratio; for
                        // example, 300 units left over give 100 and 200.
                        materiaHeader.ColumnDefinitions = new ColumnDefinitionCollection
                        {
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                            new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                            new ColumnDefinition { Width = new GridLength(70)}
                        };

                        Label headerNumeroLabel = new Label { Text = "Número clase", TextColor = Color.FromHex("#ffd729") };
                        headerNumeroLabel.Margin = new Thickness(5, 7, 0, 7);
                        headerNumeroLabel.FontAttributes = FontAttributes.Bold;
                        headerNumeroLabel.FontSize = 14;
                        headerNumeroLabel.HorizontalOptions = LayoutOptions.Start;
                        headerNumeroLabel.VerticalOptions = LayoutOptions.Center;
                        Grid.SetColumn(headerNumeroLabel, 0);
                        materiaHeader.Children.Add(headerNumeroLabel);

                        Label headerTituloLabel = new Label { Text = "Título", TextColor = Color.FromHex("#ffd729") };
                        headerTituloLabel.Margin = new Thickness(0, 7);
                        headerTituloLabel.FontAttributes = FontAttributes.Bold;
                        headerTituloLabel.FontSize = 14;
                        headerTituloLabel.HorizontalOptions = LayoutOptions.Start;
                        headerTituloLabel.VerticalOptions = LayoutOptions.Center;
                        Grid.SetColumn(headerTituloLabel, 1);
                        materiaHeader.Children.Add(headerTituloLabel);

                        Label headerAccionLabel = new Label { Text = "Acción", TextColor = Color.FromHex("#ffd729") };
                        headerAccionLabel.Margin = new Thickness(0, 7, 5, 7);
                        headerAccionLabel.FontAttributes = FontAttributes.Bold;
                        headerAccionLabel.FontSize = 14;
                        headerAccionLabel.HorizontalOptions = LayoutOptions.Start;
                        headerAccionLabel.VerticalOptions = LayoutOptions.Center;
                        Grid.SetColumn(headerAccionLabel, 2);
                        materiaHeader.Children.Add(headerAccionLabel);

                        // One-unit white line pinned to the bottom across all three columns,
                        // acting as a divider under the header. Each material row ends with the
                        // same line.
                        BoxView headerLine = new BoxView { HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.End, Color = Color.White, HeightRequest = 1 };
                        Grid.SetColumnSpan(headerLine, 3);
                        materiaHeader.Children.Add(headerLine);

                        cursoContainer.Children.Add(materiaHeader);

                        // Only the outer frameGrid is returned; the caller appends it to the area
                        // container.
                        tapBoxList.Add(frameGrid);
                    }
                }
            }
            App.rootFrame.hideLoadingScreen();
            return tapBoxList;
        }


        /// <summary>
        /// Fetches one course's materials, sorts them by class number and returns one row per
        /// material, each with its number, title and an action cell. Like LoadCursos, it shows a
        /// loading screen and hides it before returning. It returns an empty list when the request
        /// fails or has no object.
        /// </summary>
        private async Task<List<Grid>> LoadMateria(RaldarexCurso curso)
        {
            App.rootFrame.showLoadingScreen("Cargando materias del curso...");
            List<Grid> tapBoxList = new List<Grid>();
            // The course supplies the program, area and type ids for the request.
            var materiasResponse = await App.apiHelper.GetMateriasByCurso(App.thisUser.rut, curso.PrograId, curso.AreaId, curso.TipoId);
            if (materiasResponse.IsSuccess)
            {
                if (materiasResponse.Object != null)
                {
                    // OrderBy is stable, so materials with equal NumeroClase keep the API's order.
                    // For example, classes 3a, 1, 3b come out as 1, 3a, 3b.
                    List<RaldarexMateria> materiasList = materiasResponse.Object.OrderBy(item => item.NumeroClase).ToList();
                    // Reads the folder's file names into the shared list before any row is built,
                    // because LoadActions checks each material's file name against that list. The
                    // names are appended without clearing the list first.
                    if (downloadDocFolder != null)
                    {
                        foreach (var docInSDCard in await downloadDocFolder.GetFilesAsync())
                        {
                            downloadedDocsList.Add(docInSDCard.Name);
                        }
                    }
                    foreach (var material in materiasList)
                    {
                        Grid materialFirst = new Grid { HorizontalOptions = LayoutOptions.Fill };
                        materialFirst.ColumnDefinitions = new ColumnDefinitionCollection
                        {
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                            new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                            new ColumnDefinition { Width = new GridLength(70)}
                        };
                        // A single star row, so the labels and the action cell centre vertically
                        // within the row.
                        materialFirst.RowDefinitions = new RowDefinitionCollection { new RowDefinition { Height = GridLength.Star } };

                        // Number and title truncate at the tail, so long text stays on one line
                        // inside its column.
                        Label materialNumeroLabel = new Label { Text = material.NumeroClase.ToString(), TextColor = Color.White };
                        materialNumeroLabel.Margin = new Thickness(5, 7, 0, 7);
                        materialNumeroLabel.FontSize = 14;
                        materialNumeroLabel.LineBreakMode = LineBreakMode.TailTruncation;
                        materialNumeroLabel.HorizontalOptions = LayoutOptions.Start;
                        materialNumeroLabel.VerticalOptions = LayoutOptions.Center;
                        Grid.SetColumn(materialNumeroLabel, 0);
                        materialFirst.Children.Add(materialNumeroLabel);

                        Label materialTituloLabel = new Label { Text = material.Titulo, TextColor = Color.White };
                        materialTituloLabel.Margin = new Thickness(0, 7);
                        materialTituloLabel.FontSize = 14;
                        materialTituloLabel.LineBreakMode = LineBreakMode.TailTruncation;
                        materialTituloLabel.HorizontalOptions = LayoutOptions.Start;
                        materialTituloLabel.VerticalOptions = LayoutOptions.Center;
                        Grid.SetColumn(materialTituloLabel, 1);
                        materialFirst.Children.Add(materialTituloLabel);

                        // Holder for the action icons. LoadActions swaps its content, so the row
                        // itself never needs rebuilding when a file is downloaded or deleted.
                        var materialActionGrid = new Grid 
                        {
                            HorizontalOptions = LayoutOptions.Center, 
                            VerticalOptions = LayoutOptions.Center,
                        };

                        Grid.SetColumn(materialActionGrid, 2);

                        // Declared as null first so the lambda body can refer to LoadActions and
                        // call itself after each action; C# does not let a lambda read its own
                        // variable within that variable's initializing declaration.
                        Action LoadActions = null;
                        LoadActions = () => 
                        { 

                            // Clearing first keeps exactly one icon set in the cell on each
                            // redraw.
                            materialActionGrid.Children.Clear();
                            // An exact name match against the shared list decides the icons: a
                            // match gives open and delete, otherwise download. Every callback ends
                            // by rereading the folder and calling LoadActions, which flips this
                            // row's icons to match the folder's current contents.
                            if (downloadedDocsList.Any(docName => docName == material.NombreArchivo))
                            {
                                var actionGrid = GetActionGrid(
                                    ActionType.Open,
                                    async () =>
                                    {
                                        try
                                        {
                                            // Any exception from here on, including a missing
                                            // file, is caught and turned into false, and the icons
                                            // are left as they were.
                                            var file = await downloadDocFolder.GetFileAsync(material.NombreArchivo);

                                            // A false result shows the alert; the list is
                                            // refreshed and the icons are redrawn either way.
                                            var result = await DependencyService.Get<ICommonFunctions>().LaunchFile(file);
                                            if (!result)
                                            { 
                                                await App.rootFrame.DisplayAlert("Error:", "No se pudo abrir el archivo. ¿Tienes una aplicación compatible?", "Aceptar");
                                            }
                                            // The list is rebuilt rather than appended to, so
                                            // names of files no longer in the folder drop out.
                                            downloadedDocsList.Clear();
                                            foreach (var docInSDCard in await downloadDocFolder.GetFilesAsync())
                                            {
                                                downloadedDocsList.Add(docInSDCard.Name);
                                            }
                                            LoadActions();
                                            return true;
                                        }
                                        catch
                                        {
                                            return false;
                                        }
                                    },
                                    async () =>
                                    {
                                        try
                                        {
                                            var file = await downloadDocFolder.GetFileAsync(material.NombreArchivo);
                                            // After deletion, the refreshed list no longer
                                            // contains this name, so LoadActions replaces open and
                                            // delete with the download icon.
                                            await file.DeleteAsync();

                                            downloadedDocsList.Clear();
                                            foreach (var docInSDCard in await downloadDocFolder.GetFilesAsync())
                                            {
                                                downloadedDocsList.Add(docInSDCard.Name);
                                            }
                                            LoadActions();
                                            return true;
                                        }
                                        catch
                                        {
                                            return false;
                                        }
                                    }
                                );
                                materialActionGrid.Children.Add(actionGrid);

                            }
                            else
                            {
                                var actionGrid = GetActionGrid(
                                    ActionType.Download,
                                    async () =>
                                    {
                                        try
                                        {
                                            // The loading screen stays up for the whole download.
                                            // If the download fails, it is hidden only after the
                                            // alert is dismissed.
                                            App.rootFrame.showLoadingScreen("Descargando...");
                                            // When the download leaves a file named NombreArchivo
                                            // in the folder, the refresh below finds that name and
                                            // LoadActions switches this row to open and delete;
                                            // otherwise the download icon stays.
                                            var result = await DownloadFile(material.Id, material.NombreArchivo);
                                            if (!result)
                                                await Application.Current.MainPage.DisplayAlert("Error: ", "No se pudo descargar el archivo.", "Aceptar");
                                            App.rootFrame.hideLoadingScreen();
                                            downloadedDocsList.Clear();
                                            foreach (var docInSDCard in await downloadDocFolder.GetFilesAsync())
                                            {
                                                downloadedDocsList.Add(docInSDCard.Name);
                                            }
                                            LoadActions();
                                            return true;
                                        }
                                        catch
                                        {
                                            return false;
                                        }
                                    }
                                );
                                materialActionGrid.Children.Add(actionGrid);
                            }

                        };
                        
                        // Initial draw of the action cell, based on the names read from the folder
                        // above.
                        LoadActions();

                        // Placed in column 2, the fixed 70-unit column set by Grid.SetColumn
                        // above.
                        materialFirst.Children.Add(materialActionGrid);

                        BoxView materialLine = new BoxView { HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.End, Color = Color.White, HeightRequest = 1 };
                        Grid.SetColumnSpan(materialLine, 3);
                        materialFirst.Children.Add(materialLine);

                        // Rows are returned in class-number order, and the caller appends them
                        // after the header.
                        tapBoxList.Add(materialFirst);
                    }
                }
            }
            App.rootFrame.hideLoadingScreen();
            return tapBoxList;
        }

        /// <summary>
        /// Returns true only when the folder exists, the API returns a non-empty URL for matId, and
        /// the platform download reports success; every other path returns false without starting a
        /// download. fileName and the folder are passed to the platform download, and LoadActions
        /// later looks for that same name in the folder.
        /// </summary>
        public async Task<bool> DownloadFile(int matId, string fileName)
        {
            if (downloadDocFolder != null)
            {
                var response = await App.apiHelper.GetMaterialUrl(matId);
                // An empty URL string counts as failure.
                if (response.IsSuccess && response.Object != "")
                {
                    return await DependencyService.Get<ICommonFunctions>().DownloadFile(response.Object, fileName, downloadDocFolder);
                }
            }
            return false;
        }

        /// <summary>
        /// Selects the icon set that GetActionGrid builds: Download gives a single download icon,
        /// and Open gives open and delete icons side by side.
        /// </summary>
        private enum ActionType
        {
            Download,
            Open
        }

        /// <summary>
        /// Builds the action icons for one material row and wires each icon's tap to one of Funcs.
        /// Download expects exactly one function, called by the download icon. Open expects exactly
        /// two: the first is called by the open icon and the second by the delete icon. With any
        /// other count the icons are still drawn, but their taps do nothing. The functions are
        /// started without awaiting, so the tap handler returns at once while the task keeps
        /// running.
        /// </summary>
        private Grid GetActionGrid(ActionType type, params Func<Task<bool>>[] Funcs)
        {
            switch (type)
            {
                case ActionType.Download:
                    {
                        // A 32 by 32 cell with a 5-unit margin on the icon leaves a 22 by 22
                        // image, centred in the 70-unit action column.
                        Grid actionGrid = new Grid
                        {
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Center,
                            HeightRequest = 32,
                            WidthRequest = 32,
                        };
                        var downloadIcon = new CustomRenderers.UniversalImage
                        {
                            HorizontalOptions = LayoutOptions.Fill,
                            VerticalOptions = LayoutOptions.Fill,
                            UniversalSource = "Images/Icons/downloadIcon.png",
                            Margin = new Thickness(5)
                        };
                        actionGrid.Children.Add(downloadIcon);

                        // Added after the icon, so it sits above it and receives the tap.
                        var actionTapBox = new CustomRenderers.TouchBox
                        {
                            HorizontalOptions = LayoutOptions.Fill,
                            VerticalOptions = LayoutOptions.Fill
                        };

                        actionTapBox.Click += (object e, EventArgs s) =>
                        {
                            if (Funcs.Length == 1)
                            {
                                Funcs[0]();
                            }
                        };
                        actionGrid.Children.Add(actionTapBox);

                        return actionGrid;
                    }
                case ActionType.Open:
                    {
                        // Two Auto columns holding 32-unit cells. With the default Grid column
                        // spacing of 6, the total is 32 + 6 + 32 = 70 units, the width of the
                        // action column.
                        Grid actionGrid = new Grid();
                        actionGrid.ColumnDefinitions = new ColumnDefinitionCollection
                        {
                            new ColumnDefinition { Width = GridLength.Auto},
                            new ColumnDefinition { Width = GridLength.Auto }
                        };

                        var openGrid = new Grid
                        {
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Center,
                            HeightRequest = 32,
                            WidthRequest = 32,
                        };
                        var openIcon = new CustomRenderers.UniversalImage
                        {
                            HorizontalOptions = LayoutOptions.Fill,
                            VerticalOptions = LayoutOptions.Fill,
                            UniversalSource = "Images/Icons/openIcon.png",
                            Margin = new Thickness(5)
                        };
                        openGrid.Children.Add(openIcon);

                        var openTapBox = new CustomRenderers.TouchBox
                        {
                            HorizontalOptions = LayoutOptions.Fill,
                            VerticalOptions = LayoutOptions.Fill
                        };

                        openTapBox.Click += (object e, EventArgs s) =>
                        {
                            if (Funcs.Length == 2)
                            {
                                // Index 0 is the open callback.
                                Funcs[0]();
                            }
                        };
                        openGrid.Children.Add(openTapBox);

                        Grid.SetColumn(
                            openGrid,
                            0
                        );

                        actionGrid.Children.Add(openGrid);

                        var deleteGrid = new Grid
                        {
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Center,
                            HeightRequest = 32,
                            WidthRequest = 32,
                        };
                        var deleteIcon = new CustomRenderers.UniversalImage
                        {
                            HorizontalOptions = LayoutOptions.Fill,
                            VerticalOptions = LayoutOptions.Fill,
                            UniversalSource = "Images/Icons/deleteIcon.png",
                            Margin = new Thickness(5)
                        };
                        deleteGrid.Children.Add(deleteIcon);

                        var deleteTapBox = new CustomRenderers.TouchBox
                        {
                            HorizontalOptions = LayoutOptions.Fill,
                            VerticalOptions = LayoutOptions.Fill
                        };

                        deleteTapBox.Click += (object e, EventArgs s) =>
                        {
                            if (Funcs.Length == 2)
                            {
                                // Index 1 is the delete callback.
                                Funcs[1]();
                            }
                        };

                        deleteGrid.Children.Add(deleteTapBox);

                        Grid.SetColumn(
                            deleteGrid,
                            1
                        );

                        actionGrid.Children.Add(deleteGrid);
                        return actionGrid;
                    }
                // Any other value yields an empty Grid with no icons.
                default:
                    {
                        return new Grid();
                    }
            }
        }
    }
}
