/*
 * Builds an accordion of the current user's subjects. Each subject has a table of uploaded
 * materials that can be downloaded, opened or deleted in a local folder. Loaded runs from the
 * constructor. It labels the current month, resolves the download folder and fetches the subjects.
 * For each subject it fetches the materials and builds one row per material. Each row's action
 * cell is rebuilt by a per-row closure. The closure shows a download button or open and delete
 * buttons, depending on whether the material's file name is in downloadedDocsList. GetActionGrid
 * turns the callbacks into tappable icons, and downloadFile builds the request URL. Every action
 * refreshes the shared file list from the folder and then rebuilds its own row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PrinoVia.Core;
using PrinoVia.Core.CustomRenderers;
using PCLStorage;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrinoVia.Views.Primary
{
	public partial class Materias : ContentView
	{
        /// <summary>
        /// Download destination shared by every row's actions. It stays null when folder resolution
        /// throws, and then no material rows are built and downloadFile returns false.
        /// </summary>
        IFolder downloadDocFolder;
        /// <summary>
        /// File names present in downloadDocFolder, the only test for whether a row offers download
        /// or open/delete. Each subject appends the folder listing without clearing first, so names
        /// can repeat until an action clears and reloads the list; lookups use Any, so repeats
        /// don't change the result.
        /// </summary>
        List<string> downloadedDocsList = new List<string>();
        /// <summary>
        /// Base address for downloads; downloadFile appends the numeric material id, so id 42
        /// requests downloadUrl followed by "42". It is evaluated when the instance is created,
        /// before the constructor body runs.
        /// </summary>
        string downloadUrl = App.DesaIp + "Descargas/DescargarDocumento/";

        public Materias ()
		{
			InitializeComponent ();
            // Loaded is async void and is not awaited, so the constructor returns at its first
            // await and the subjects and materials are added to the view later, as each request
            // completes.
            Loaded();
		}

        public async void Loaded()
        {
            // Shows the month name from CommonFunctions.GetMonthNameEs, a space and the four-digit
            // year of today's date.
            actualMonthLabel.Text = CommonFunctions.GetMonthNameEs(DateTime.Today.Month) + " " + DateTime.Today.Year;

            // The boolean chosen by CommonFunctions.OnPlatform picks between a folder under a
            // platform-supplied path and a folder in PCLStorage local storage.
            if ((bool)CommonFunctions.OnPlatform(true, false, false))
            {
                try
                {
                    // The platform service gives the base path; the two nested folders below are
                    // opened if they already exist, so repeated loads reuse the same location
                    // instead of failing.
                    var path = Xamarin.Forms.DependencyService.Get<ICommonFunctions>().GetSDPath();
                    downloadDocFolder = await FileSystem.Current.GetFolderFromPathAsync(path);
                    downloadDocFolder = await downloadDocFolder.CreateFolderAsync("Raldarex", CreationCollisionOption.OpenIfExists);
                    downloadDocFolder = await downloadDocFolder.CreateFolderAsync("materiales", CreationCollisionOption.OpenIfExists);

                }
                catch (Exception)
                {
                    // Any failure while resolving or creating the folders leaves the folder null,
                    // which later skips the material rows and leads to the folder error alert.
                    downloadDocFolder = null;
                }
            }
            else
            {
                try
                {
                    // Uses a "docs" folder inside the app's local storage, created on first run
                    // and reused afterwards.
                    downloadDocFolder = await FileSystem.Current.LocalStorage.CreateFolderAsync("docs", CreationCollisionOption.OpenIfExists);
                }
                catch (Exception)
                {
                    downloadDocFolder = null;
                }
            }


            // Subjects are requested by the logged-in user's rut; on failure or a null result
            // nothing is added and no message is shown.
            var queryRamos = await App.apiHelper.GetRamoByRut(App.thisUser.rut);
            if (queryRamos.IsSuccess && queryRamos.Object != null)
            {

                var materias = queryRamos.Object;
                foreach (var materia in materias)
                {
                    // Declared inside the loop so the header's click lambda captures this
                    // subject's own arrows and container, not those of the last subject built.
                    UniversalImage ramoCloseArrow;
                    StackLayout ramoContainer;
                    UniversalImage ramoOpenArrow;
                    // Outer grid for one subject: a fixed 45-unit header row and an auto-sized row
                    // for the collapsible material table.
                    Grid ramoHeaderGrid = new Grid()
                    {
                        VerticalOptions = LayoutOptions.Start,
                        RowDefinitions = new RowDefinitionCollection
                        {
                            new RowDefinition
                            {
                                Height = new GridLength(45.0)
                            },
                            new RowDefinition
                            {
                                Height = GridLength.Auto
                            }
                        }
                    };

                    #region Materia Header Layout

                    // The order of these four children matters: the code below reaches them by
                    // index as open arrow (0), closed arrow (1), name label (2) and touch area
                    // (3).
                    var materiaGrid = new Grid()
                    {
                        BackgroundColor = materia.defaultBgColor,
                        Children =
                    {
                        //Arrow open
                        new UniversalImage()
                        {
                            UniversalSource = "Images/Menu/arrow_down.png",
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.Center,
                            Margin = new Thickness(10.0,0.0),
                            IsVisible = false,
                        },

                        //Arrow Close
                        new UniversalImage()
                        {
                            UniversalSource = "Images/Menu/arrow_right.png",
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.Center,
                            Margin = new Thickness(10.0, 0.0),
                            IsVisible = true,
                        },
                        
                        //Materia Name
                        new Label
                        {
                            Text = materia.materiaName,
                            TextColor = Color.White,
                            FontSize = 16,
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.Start,
                        },

                        // Touchbox
                        new TouchBox()
                        {
                            HorizontalOptions = LayoutOptions.Fill,
                            VerticalOptions = LayoutOptions.Fill,
                        },
                    },
                        ColumnDefinitions = new ColumnDefinitionCollection()
                    {
                        new ColumnDefinition()
                        {
                            Width = GridLength.Auto
                        },
                        new ColumnDefinition()
                        {
                            Width = GridLength.Star,
                        }

                    }
                    };

                    Grid.SetRow(materiaGrid, 0);

                    // Both arrows sit in the same auto-width column and only one is visible at a
                    // time; the assignments inside the calls keep references for the toggle
                    // handler.
                    Grid.SetColumn(ramoOpenArrow = (UniversalImage)materiaGrid.Children[0], 0);
                    Grid.SetColumn(ramoCloseArrow = (UniversalImage)materiaGrid.Children[1], 0);

                    Grid.SetColumn(materiaGrid.Children[2], 1);

                    // The touch area spans both columns and is added last, so it lies over the
                    // arrows and label and a tap anywhere on the header toggles the subject.
                    Grid.SetColumnSpan(materiaGrid.Children[3], 2);


                    ramoHeaderGrid.Children.Add(materiaGrid);
                    #endregion

                    // The table starts collapsed, matching the initial state of the arrows (closed
                    // visible, open hidden).
                    ramoContainer = new StackLayout()
                    {
                        IsVisible = false
                    };
                    Grid.SetRow(ramoContainer, 1);
                    ramoHeaderGrid.Children.Add(ramoContainer);

                    //Grilla principal para agregar los componentes del acordeón
                    //Agregar título de la grilla


                    //Agregar evento para mostrar los ramos de la materia
                    ((TouchBox)materiaGrid.Children[3]).Click += (object e, EventArgs s) =>
                    {
                        // Order matters: the arrows are set from the container's visibility before
                        // it flips. Starting collapsed, the closed arrow becomes hidden, the open
                        // arrow visible, and then the container becomes visible; the next tap
                        // reverses all three.
                        ramoCloseArrow.IsVisible = ramoContainer.IsVisible;
                        ramoOpenArrow.IsVisible = !ramoCloseArrow.IsVisible;
                        ramoContainer.IsVisible = !ramoContainer.IsVisible;

                    };

                    // Heading row using the same 1*:2*:70 column split as each material row, so
                    // the headings line up with the date, description and action cells.
                    var titleGrid = new Grid()
                    {
                        BackgroundColor = Xamarin.Forms.Color.FromHex("#3383c3"),
                        HorizontalOptions = LayoutOptions.Fill,
                        ColumnDefinitions = new ColumnDefinitionCollection()
                        {
                            new ColumnDefinition()
                            {
                                Width = new GridLength(1.0, GridUnitType.Star)
                            },
                            new ColumnDefinition()
                            {
                                Width = new GridLength(2.0, GridUnitType.Star)
                            },
                            new ColumnDefinition()
                            {
                                Width = new GridLength(70.0)
                            }

                        },

                    };

                    //Agregar títulos de la cabecera a la misma grilla

                    #region Tabla Materiales


                    //Agregar título Fecha en columna 0
                    var fechaTitle = new Label()
                    {
                        Text = "Fecha",
                        TextColor = Xamarin.Forms.Color.FromHex("#ffd729"),
                        Margin = new Thickness(5.0, 7.0, 0.0, 7.0),
                        FontAttributes = FontAttributes.Bold,
                        FontSize = 14,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Center
                    };
                    Grid.SetColumn(fechaTitle, 0);
                    titleGrid.Children.Add(fechaTitle);
                    //Agregar título Descripción en columna 1

                    var descripcionTitle = new Label()
                    {
                        Text = "Descripción",
                        TextColor = Xamarin.Forms.Color.FromHex("#ffd729"),
                        Margin = new Thickness(0.0, 7.0),
                        FontAttributes = FontAttributes.Bold,
                        FontSize = 14,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Center
                    };
                    Grid.SetColumn(descripcionTitle, 1);
                    titleGrid.Children.Add(descripcionTitle);

                    //Agregar título Acción en columna 2

                    var accionTitle = new Label()
                    {
                        Text = "Acción",
                        TextColor = Xamarin.Forms.Color.FromHex("#ffd729"),
                        Margin = new Thickness(0.0, 7.0, 5.0, 7.0),
                        FontAttributes = FontAttributes.Bold,
                        FontSize = 14,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Center
                    };
                    Grid.SetColumn(accionTitle, 2);
                    titleGrid.Children.Add(accionTitle);

                    //Agregar BV al final de la grilla
                    var titleBV = new BoxView()
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.End,
                        Color = Xamarin.Forms.Color.White,
                        HeightRequest = 1
                    };
                    // White one-unit line spanning all three columns at the bottom of the heading
                    // row, used as a separator.
                    Grid.SetColumnSpan(titleBV, 3);

                    titleGrid.Children.Add(titleBV);


                    //Agregar grilla a la grilla principal
                    ramoContainer.Children.Add(titleGrid);
                    #endregion

                    // Materials are requested by subject name and awaited inside the loop, so
                    // subjects are processed one after another in the order returned.
                    var queryMaterials = await App.apiHelper.GetMaterialList(materia.materiaName);
                    // Rows are built only when the request succeeded, returned a list and the
                    // download folder exists; otherwise the else branch decides which message, if
                    // any, to show.
                    if (queryMaterials.IsSuccess && queryMaterials.Object != null && downloadDocFolder != null)
                    {
                        var materialList = queryMaterials.Object;

                        // The folder listing is read again for each subject, so the name list
                        // reflects the files present when that subject was built.
                        var downloadedFiles = await downloadDocFolder.GetFilesAsync();

                        foreach (var item in downloadedFiles)
                        {
                            downloadedDocsList.Add(item.Name);
                        }

                        foreach (var material in materialList)
                        {


                            //Creación de grilla de contenido
                            var contentGrid = new Grid()
                            {
                                HorizontalOptions = LayoutOptions.Fill,
                                ColumnDefinitions = new ColumnDefinitionCollection()
                                {
                                    new ColumnDefinition()
                                    {
                                        Width = new GridLength(1.0, GridUnitType.Star)
                                    },
                                    new ColumnDefinition()
                                    {
                                        Width = new GridLength(2.0, GridUnitType.Star)
                                    },
                                    new ColumnDefinition()
                                    {
                                        Width = new GridLength(70)
                                    }

                                },
                                RowDefinitions = new RowDefinitionCollection()
                                {
                                    new RowDefinition()
                                    {
                                        // A single star row lets the wrapped date and description
                                        // labels decide the row height.
                                        Height = GridLength.Star
                                    }
                                },
                            };

                            //Creación de cada labcel de contenido
                            var fecha = new Label()
                            {
                                Text = material.fechaSubida.ToString("dd/MM/yyyy"),
                                TextColor = Xamarin.Forms.Color.White,
                                Margin = new Thickness(5.0, 7.0, 0.0, 7.0),
                                FontSize = 14,
                                LineBreakMode = LineBreakMode.WordWrap,
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Center
                            };
                            // The upload date is shown with two-digit day and month and a
                            // four-digit year, separated by slashes.
                            Grid.SetColumn(fecha, 0);
                            contentGrid.Children.Add(fecha);

                            var decription = new Label()
                            {
                                Text = material.descripcion,
                                TextColor = Xamarin.Forms.Color.White,
                                Margin = new Thickness(0.0, 7.0),
                                FontSize = 14,
                                LineBreakMode = LineBreakMode.WordWrap,
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Center
                            };
                            Grid.SetColumn(decription, 1);
                            contentGrid.Children.Add(decription);

                            // Fixed holder in column 2; loadActions replaces its children, so the
                            // row itself never has to be rebuilt.
                            Grid materialActionGrid = new Grid()
                            {
                                HorizontalOptions = LayoutOptions.Center,
                                VerticalOptions = LayoutOptions.Center
                            };
                            Grid.SetColumn(materialActionGrid, 2);

                            // Declared as null first so the lambda assigned next can call itself
                            // after each action; C# does not allow a local to be used inside its
                            // own initializer.
                            Action loadActions = null;

                            loadActions = () =>
                            {
                                //Validar si existe o no el archivo en el destino
                                materialActionGrid.Children.Clear();

                                // A material counts as downloaded only when a file with exactly
                                // the same name (an ordinal, case-sensitive comparison) is in the
                                // cached list.
                                if (downloadedDocsList.Any(docName => docName == material.nombre))
                                {
                                    //Hay que renderizar grilla de botones acción abrir y eliminar
                                    var actionGrid = GetActionGrid(ActionType.Open,

                                    async () =>
                                    {
                                        try
                                        {
                                            // Opens the stored file through the platform service;
                                            // a false result means the file could not be launched,
                                            // and the user is told a compatible app may be
                                            // missing.
                                            var fileToOpen = await downloadDocFolder.GetFileAsync(material.nombre);
                                            if (!(await Xamarin.Forms.DependencyService.Get<ICommonFunctions>().LaunchFile(fileToOpen)))
                                            {
                                                await App.rootFrame.DisplayAlert("Error:", "No se pudo abrir el archivo. ¿Tienes una aplicación compatible?", "Aceptar");
                                            }

                                            // The list is reloaded from the folder and the row is
                                            // rebuilt, so the buttons match the files that
                                            // actually exist after opening.
                                            downloadedDocsList.Clear();

                                            foreach (var item in (await downloadDocFolder.GetFilesAsync()))
                                            {
                                                downloadedDocsList.Add(item.Name);
                                            }

                                            loadActions();

                                            return true;
                                        }
                                        catch
                                        {
                                            // Any exception, such as the file no longer being in
                                            // the folder, ends the action silently with false;
                                            // nothing awaits this result.
                                            return false;
                                        }
                                    },


                                    async () =>
                                    {
                                        try
                                        {
                                            // Deletes the stored file and then reloads the list,
                                            // so loadActions finds no match and the row goes back
                                            // to the download button.
                                            var fileToRemove = await downloadDocFolder.GetFileAsync(material.nombre);
                                            await fileToRemove.DeleteAsync();
                                            downloadedDocsList.Clear();
                                            foreach (var item in (await downloadDocFolder.GetFilesAsync()))
                                            {
                                                downloadedDocsList.Add(item.Name);
                                            }

                                            loadActions();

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
                                    //Hay que renderizar grilla de botones acción descargar
                                    var actionGrid = GetActionGrid(ActionType.Download, async () =>
                                    {
                                        // The loading screen covers the download; on a false
                                        // result an alert is shown before the screen is hidden.
                                        App.rootFrame.showLoadingScreen("Descargando...");
                                        if (!(await this.downloadFile(material.id, material.nombre)))
                                        {
                                            await App.rootFrame.DisplayAlert("Error: ", "No se pudo descargar el archivo.", "Aceptar");
                                        }
                                        App.rootFrame.hideLoadingScreen();
                                        // The list is refreshed whether or not the download
                                        // succeeded, so a file that did arrive switches the row to
                                        // open/delete and a failed one leaves the download button.
                                        downloadedDocsList.Clear();
                                        foreach (var item in (await downloadDocFolder.GetFilesAsync()))
                                        {
                                            downloadedDocsList.Add(item.Name);
                                        }
                                        loadActions();

                                        return true;
                                    });
                                    materialActionGrid.Children.Add(actionGrid);
                                }

                            };
                            // First build of the action cell, based on the listing read for this
                            // subject.
                            loadActions();
                            contentGrid.Children.Add(materialActionGrid);


                            //Agregar BV al final de la grilla
                            var bv = new BoxView()
                            {
                                HorizontalOptions = LayoutOptions.Fill,
                                VerticalOptions = LayoutOptions.End,
                                Color = Xamarin.Forms.Color.White,
                                HeightRequest = 1
                            };
                            // Separator line under each material row, spanning all three columns.
                            Grid.SetColumnSpan(bv, 3);
                            contentGrid.Children.Add(bv);

                            //Agregar grilla a la grilla principal
                            ramoContainer.Children.Add(contentGrid);
                        }
                    }
                    else
                    {
                        // Reached when the request failed, the list was null or the folder is
                        // missing. A 404 failure adds no rows and shows no message.
                        if (!queryMaterials.IsSuccess)
                        {
                            if (queryMaterials.RespCode == 404)
                            {
                                //Mensaje no hay material subido aún
                            }
                            else
                            {
                                // Other failures show the response code and message, e.g. code 500
                                // with message "x" appears as "(500) x".
                                await App.rootFrame.DisplayAlert("Error:", string.Format("({0}) {1}", queryMaterials.RespCode, queryMaterials.RespMsg), "Aceptar");
                            }
                        }
                        else
                        {
                            // Reached when the request succeeded but either the list was null or
                            // the download folder could not be resolved; this message is shown in
                            // both cases.
                            await App.rootFrame.DisplayAlert("Error: ", "No se ha podido crear la carpeta de descargas.", "Aceptar");
                        }
                    }
                    // The subject is added to the page only after its material request has
                    // finished and its table is built, so subjects appear one at a time.
                    ramosStack.Children.Add(ramoHeaderGrid);
                }
            }
        }

        /// <summary>
        /// Builds 32x32 tappable icons for a row's actions. Callbacks are matched by position:
        /// Download uses exactly one, and Open uses exactly two (open, then delete). With any other
        /// count the taps do nothing. Returned tasks are not awaited, so the tap handler does not
        /// wait for the action and does not see its result or exceptions.
        /// </summary>
        Grid GetActionGrid(ActionType type, params Func<Task<bool>>[] Funcs)
        {
            switch (type)
            {
                case ActionType.Download:

                    // Fixed-size cell so the icon and its touch area share the same 32x32 bounds.
                    Grid downloadGrid = new Grid()
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        HeightRequest = 32,
                        WidthRequest = 32,
                    };

                    // The 5-unit margin leaves the icon drawn at about 22x22 inside the 32x32 cell
                    // while the whole cell stays tappable.
                    UniversalImage downloadImg = new UniversalImage()
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.Fill,

                        UniversalSource = "Images/Icons/downloadIcon.png",
                        Margin = new Thickness(5.0)
                    };

                    downloadGrid.Children.Add(downloadImg);

                    // Added after the image so it lies on top and receives the tap.
                    TouchBox downloadTap = new TouchBox()
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.Fill
                    };

                    // Starts the single download callback and returns at once; a second tap while
                    // it runs starts another download.
                    downloadTap.Click += (object e, EventArgs s) =>
                    {
                        //Download action                    

                        if (Funcs.Length == 1)
                        {
                            Funcs[0]();
                        }
                    };

                    downloadGrid.Children.Add(downloadTap);
                    return downloadGrid;
                case ActionType.Open:
                    //Doble grilla
                    Grid mainGrid = new Grid()
                    {
                        ColumnDefinitions = new ColumnDefinitionCollection()
                        {
                            new ColumnDefinition()
                            {
                                Width = GridLength.Auto
                            },
                            new ColumnDefinition()
                            {
                                Width = GridLength.Auto
                            }
                        }
                    };


                    #region Ver Material

                    Grid openGrid = new Grid()
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        HeightRequest = 32,
                        WidthRequest = 32,
                    };

                    UniversalImage openImg = new UniversalImage()
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.Fill,
                        UniversalSource = "Images/Icons/openIcon.png",
                        Margin = new Thickness(5.0)
                    };



                    openGrid.Children.Add(openImg);

                    TouchBox openTap = new TouchBox()
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.Fill
                    };

                    // Only the first of the two callbacks runs here; the length check keeps a
                    // one-callback call from attaching delete behaviour to the open icon.
                    openTap.Click += (object e, EventArgs s) =>
                    {
                        //Open action                    
                        if (Funcs.Length == 2)
                        {
                            Funcs[0]();
                        }
                    };

                    openGrid.Children.Add(openTap);


                    // Open icon in the left column; the delete icon goes in the right one.
                    Grid.SetColumn(openGrid, 0);

                    mainGrid.Children.Add(openGrid);
                    #endregion
                    #region Eliminar Material
                    Grid deleteGrid = new Grid()
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        HeightRequest = 32,
                        WidthRequest = 32,
                    };

                    UniversalImage deleteImg = new UniversalImage()
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.Fill,
                        UniversalSource = "Images/Icons/deleteIcon.png",
                        Margin = new Thickness(5.0)
                    };



                    deleteGrid.Children.Add(deleteImg);

                    TouchBox deleteTap = new TouchBox()
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.Fill
                    };

                    // Runs the second callback, which Loaded supplies as the delete action.
                    deleteTap.Click += (object e, EventArgs s) =>
                    {
                        //Delete action                    
                        if (Funcs.Length == 2)
                        {
                            Funcs[1]();
                        }
                    };

                    deleteGrid.Children.Add(deleteTap);

                    Grid.SetColumn(deleteGrid, 1);

                    mainGrid.Children.Add(deleteGrid);
                    #endregion

                    return mainGrid;

            }

            // Reached only for ActionType values other than Download and Open, giving an empty
            // cell.
            return new Grid();
        }

        /// <summary>
        /// Returns false without any request when the download folder was not resolved. Otherwise
        /// it appends the material id to downloadUrl and passes the URL, the file name and the
        /// folder to the platform download service, returning its result. Callers then refresh the
        /// file list.
        /// </summary>
        public async Task<bool> downloadFile(int fileId, string fileName)
        {
            if (downloadDocFolder != null)
            {
                // For example, fileId 7 gives downloadUrl followed by "7".
                var fileUrl = downloadUrl + fileId;
                return await Xamarin.Forms.DependencyService.Get<ICommonFunctions>().DownloadFile(fileUrl, fileName, downloadDocFolder);
            }
            return false;
        }

        /// <summary>
        /// Selects the layout built by GetActionGrid: a single download icon, or open and delete
        /// icons.
        /// </summary>
        private enum ActionType
        {
            Download = 0,
            Open = 1
        }
    }
}
