/*
 * Builds the set of navigation cards and side-menu rows that a user's profile may open, using
 * fixed lookup tables indexed by view column. getProfileActions turns the user's profile number
 * into a table row through getGenericProfileId. It then walks view columns 1 to 12, and for each
 * column enabled in that row it builds a card laid out by the container table, plus a menu row
 * when a menu icon name exists. Every card and menu row gets a TouchBox whose tap builds a fresh
 * page with getPageById and hands it to App.rootFrame. Three live widgets are kept in static
 * fields on Main and reused across calls instead of being rebuilt.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Plugin.PushNotification;
using PrinoVia.Core.CustomRenderers;

using PrinoVia.Views.Primary;

namespace PrinoVia.Core
{
    class ProfileCore
    {
        /// <summary>
        /// Rows follow the indexes getGenericProfileId returns (0 Alumno up to 5 Funcionario, then
        /// a Top row). Column 0 is a flag handed back as the first tuple item, and columns 1 to 12
        /// say whether that view is offered; they match the indexes of the title, icon and page
        /// tables. For example, Funcionario (row 5) has column 3 false, so it gets no Ejercicios
        /// card or menu row.
        /// </summary>
        private static bool[,] isProfileViewArray =
            {
                { false, false, false, false, false, false,      false, false, false, false, false,         false, false }, // Alumno                   - 34
                { false, false, true,  false, false, false,      false, false, false, true , false,         false, false }, // Profesor                 - 35
                { false, false, false, false, false, false,      false, false, false, false, false,         false, false }, // Exalumno                 - 33
                { true, false, true,   true , false, false,      false,  true, true , true , false,         false, false }, // Relator                  -  6
                { true, true , true,   true,   true, true,       true,   true, true , true,   true,  true,  true  }, // Apoderado                -  2
                { true, true , true,   false,  true, true,       true,   true, true , true,   false, true,  false }, // Funcionario              -  9
                { false, true , true,  true,   true, false,      false,  true, true , true,   false, true,  false }  // Top

                // |Perfil        - I       Mis LOGROS| MI HORARIO | MIS | ASISTENCIA | ASIST-FUNC 2019 | INSC-ENSAYOS | ESTUDIO-2019 | MAT-WEB | Notificaciones | BIBLIOTECA | CTA. CTE | Datos
            };
        /// <summary>
        /// Same shape as the visibility table; it picks the card layout for each profile and view.
        /// A value of 0 gives a 160-wide two-row card, 1 gives a 110-wide card with title and icon
        /// in one cell, and -1 gives neither, leaving only the TouchBox in the grid. The value is
        /// also returned as the fourth tuple item. For example, Apoderado enables views 10 and 12,
        /// but both have -1, so those cards hold only the tap box.
        /// </summary>
        private static int[,] profileViewContainerIdArray =
            {
                {-1, 1, 1, 1, 1, 0, 0, -1, -1, 0       , -1, -1, -1},  // Alumno                   - 34
                {-1, 1, 1, 1, 1, 0, 0, -1, -1, 0       , -1, -1, -1},  // Profesor                 - 35
                {-1, 1, 1, 1, 1, 0, 0, -1, -1, 0       , -1, -1, -1},  // Exalumno                 - 33
                {-1, 1, 1, 1, 1, 0, 0, 1, 1, 0         , -1, -1, -1},  // Relator                  -  6
                {-1, 1, 1, 1, 1, 0, 0, 1, 1, 0         , -1, -1, -1},  // Apoderado                -  2
                {-1, 1, 1, 1, 1, -1, 1, -1, -1, 0      , -1, 1, -1},   // Funcionario              -  9
                {-1, 1, 1, 1, 1, 0, 0, -1, -1, 0       , -1, -1, -1}   // Top
            };
        /// <summary>
        /// Indexed by view column; entry 0 is blank because column 0 is the flag, not a view.
        /// </summary>
        private static string[] profileViewTitleArray =
            {
                "", "Mis Logros", "Mi Horario", "Ejercicios", "Asistencia", "Asistencia", "Inscripción de Ensayos", "Materiales de Clases" , "Materiales de la Web", "Notificaciones", "Biblioteca", "Cuenta corriente", "Mis datos"
            };
        /// <summary>
        /// Card icons under Images/Icons/. The empty entries (5, 10, 12) sit only at views whose
        /// layout in the container table never reads this array: 5 uses the shared attendance
        /// image, and 10 and 12 are always -1.
        /// </summary>
        private static string[] profileViewIconNameArray =
            {
                "", "logros.png", "horario.png", "ensayos.png", "asistencia.png", "", "ensayos.png", "materias.png", "materias.png", "notifications.png", "", "dinero.png", ""
            };
        /// <summary>
        /// Side-menu icons. An empty name means no menu row is built for that view, which happens
        /// only at column 5, so the second Asistencia view appears as a card only.
        /// </summary>
        private static string[] profileViewHambIconNameArray =
            {
                "", "hamb_logros.png", "hamb_horarios.png", "hamb_ensayos.png", "hamb_asistencia.png", "", "hamb_ensayos.png", "hamb_materias.png" , "hamb_materias.png", "hamb_notificaciones.png", "hamb_biblioteca.png", "hamb_dinero.png", "hamb_datos.png"
            };

        /// <summary>
        /// Returns null for an unrecognised profile number. Otherwise it returns the row's column-0
        /// flag and one tuple per enabled view: view index, card grid, menu grid (null when the
        /// view has no menu icon) and container code. For example, input 9 maps to row 5, so the
        /// flag is true and the list holds 9 tuples (views 1, 2, 4 to 9 and 11).
        /// </summary>
        public static Tuple<bool, List<Tuple<int, Grid, Grid, int>>> getProfileActions(int profileIdFromUser)
        {
            List<Tuple<int, Grid, Grid, int>> profileActionCollection = new List<Tuple<int, Grid, Grid, int>>();
            int genericProfileId = getGenericProfileId(profileIdFromUser);
            // -1 means the number is not one of the six mapped profiles.
            if (genericProfileId == -1)
                return null;

            if (genericProfileId >= 0 && genericProfileId < 11)
            {
                // Starts at 1 because column 0 is the returned flag, not a view, and ends at 12,
                // the last column of every table.
                for (var x = 1; x < 13; x++)
                {
                    if (isProfileViewArray[genericProfileId, x])
                    {
                        var carGrid = new Grid();

                        // Layout 0: the title goes in an auto-height top row and the view's
                        // content fills the star row below it.
                        if (profileViewContainerIdArray[genericProfileId, x] == 0) // 80 px
                        {
                            carGrid.WidthRequest = 160; // 2x80
                            carGrid.RowDefinitions = new RowDefinitionCollection()
                            {
                                new RowDefinition{ Height = GridLength.Auto},
                                new RowDefinition{ Height = GridLength.Star},
                            };

                            var titleLabel = new Label()
                            {
                                Text = profileViewTitleArray[x],
                                TextColor = Color.FromHex("#75a7d2"),
                                FontSize = 15,
                                HorizontalOptions = LayoutOptions.Center,
                                VerticalOptions = LayoutOptions.Start
                            };

                            Grid.SetRow(titleLabel, 0);
                            carGrid.Children.Add(titleLabel);

                            // View 5 shows the attendance image shared on Main rather than a fixed
                            // icon. It is created on the first call; on later calls it is detached
                            // from the card it sat in, so the same instance can be moved into this
                            // new card.
                            if (x == 5) // USUARIO EN PERMITIDO EN ASISTENCIA
                            {
                                if (Main.assistImage != null)
                                {
                                    if (Main.assistImage.Parent != null)
                                        Main.assistImage.Parent = null;
                                }
                                else
                                {
                                    Main.assistImage = new UniversalImage
                                    {
                                        HorizontalOptions = LayoutOptions.Center,
                                        VerticalOptions = LayoutOptions.Fill,
                                        Margin = new Thickness(0, 5),
                                        Aspect = Aspect.AspectFill
                                    };
                                }
                                Grid.SetRow(Main.assistImage, 1);
                                carGrid.Children.Add(Main.assistImage);
                            }
                            else if (x == 6)  // ENSAYOS
                            {
                                // Same reuse pattern for the essay counter label on Main. It
                                // starts at "0/0" only when first created, and later calls keep
                                // whatever text it holds.
                                if (Main.ensayoLabel != null)
                                {
                                    if (Main.ensayoLabel.Parent != null)
                                        Main.ensayoLabel.Parent = null;
                                }
                                else
                                {
                                    Main.ensayoLabel = new Label()
                                    {
                                        Text = "0/0",
                                        TextColor = Color.White,
                                        FontSize = 30,
                                        HorizontalOptions = LayoutOptions.Center,
                                        VerticalOptions = LayoutOptions.Center,
                                    };
                                }
                                Grid.SetRow(Main.ensayoLabel, 1);
                                carGrid.Children.Add(Main.ensayoLabel);
                            }
                            else if (x == 9) // Notificaciones es especial
                            {
                                // Notifications show their icon and the shared counter label from
                                // Main side by side, in a horizontal stack placed in the content
                                // row.
                                var notiStack = new StackLayout()
                                {
                                    HorizontalOptions = LayoutOptions.Center,
                                    VerticalOptions = LayoutOptions.Center,
                                    Orientation = StackOrientation.Horizontal
                                };
                                var iconNoti = new UniversalImage
                                {
                                    UniversalSource = "Images/Icons/" + profileViewIconNameArray[x],
                                    HorizontalOptions = LayoutOptions.Center,
                                    VerticalOptions = LayoutOptions.Fill,
                                    Margin = new Thickness(0, 5),
                                    Aspect = Aspect.AspectFill
                                };

                                notiStack.Children.Add(iconNoti);



                                // Same reuse pattern as the other shared widgets; this label
                                // starts empty and keeps its text across rebuilds.
                                if (Main.notificacionesLabel != null)
                                {
                                    if (Main.notificacionesLabel.Parent != null)
                                        Main.notificacionesLabel.Parent = null;
                                }
                                else
                                {
                                    Main.notificacionesLabel = new Label()
                                    {
                                        Text = "",
                                        TextColor = Color.White,
                                        FontSize = 26,
                                        HorizontalOptions = LayoutOptions.Center,
                                        VerticalOptions = LayoutOptions.Center,
                                    };
                                }
                                notiStack.Children.Add(Main.notificacionesLabel);

                                Grid.SetRow(notiStack, 1);
                                carGrid.Children.Add(notiStack);
                            }
                            else
                            {
                                // Every other layout-0 view gets its plain icon from the card icon
                                // table.
                                var icon = new UniversalImage
                                {
                                    UniversalSource = "Images/Icons/" + profileViewIconNameArray[x],
                                    HorizontalOptions = LayoutOptions.Center,
                                    VerticalOptions = LayoutOptions.Fill,
                                    Margin = new Thickness(0, 5),
                                    Aspect = Aspect.AspectFill
                                };

                                Grid.SetRow(icon, 1);
                                carGrid.Children.Add(icon);
                            }
                        }
                        else if (profileViewContainerIdArray[genericProfileId, x] == 1) // 110px
                        {
                            // Layout 1 defines no rows, so the start-aligned title and the
                            // end-aligned icon share the single cell.
                            carGrid.HorizontalOptions = LayoutOptions.Fill;
                            carGrid.WidthRequest = 110;

                            var titleLabelAbs = new Label()
                            {
                                Text = profileViewTitleArray[x],
                                TextColor = Color.FromHex("#ffd72b"),
                                FontSize = 20,
                                FontAttributes = FontAttributes.Bold,
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Center,
                                Margin = new Thickness(20, 0, 0, 0)
                            };
                            carGrid.Children.Add(titleLabelAbs);

                            var iconAbs = new UniversalImage
                            {
                                UniversalSource = "Images/Icons/" + profileViewIconNameArray[x],
                                HeightRequest = 65,
                                HorizontalOptions = LayoutOptions.End,
                                VerticalOptions = LayoutOptions.Center,
                                Aspect = Aspect.AspectFill,
                                Margin = new Thickness(0, 15, 20, 15)
                            };
                            carGrid.Children.Add(iconAbs);
                        }

                        // Added after the other children, so it is drawn on top and receives taps
                        // over the whole card.
                        var tb = new TouchBox
                        {
                            HorizontalOptions = LayoutOptions.Fill,
                            VerticalOptions = LayoutOptions.Fill,
                        };
                        // Layout 0 has two rows, so the box spans both; layouts 1 and -1 define
                        // none, and the box fills the single cell.
                        if (carGrid.RowDefinitions.Count > 0)
                        {
                            Grid.SetRowSpan(tb, carGrid.RowDefinitions.Count);
                        }

                        // Copy of x for the closures. A for-loop variable is shared across
                        // iterations, so capturing x directly would make every tap see its final
                        // value, 13, which getPageById maps to Main.
                        int id = x;
                        tb.Click += (object e, EventArgs s) =>
                        {
                            // A new page instance is built on each tap, so no page state carries
                            // over between visits.
                            App.rootFrame.navigate(getPageById(id));
                        };
                        carGrid.Children.Add(tb);

                        Grid carHambGrid = null;
                        // A menu row is built only for views that have a menu icon name.
                        if (profileViewHambIconNameArray[x] != "")
                        {
                            carHambGrid = new Grid();
                            carHambGrid.MinimumHeightRequest = 40;
                            // The icon column and the title column split the width 1:5.
                            carHambGrid.ColumnDefinitions = new ColumnDefinitionCollection()
                            {
                                new ColumnDefinition(){ Width = new GridLength(1, GridUnitType.Star)},
                                new ColumnDefinition(){ Width = new GridLength(5, GridUnitType.Star)},
                            };

                            var icon = new UniversalImage
                            {
                                UniversalSource = "Images/Icons/" + profileViewHambIconNameArray[x],
                                HorizontalOptions = LayoutOptions.Center,
                                VerticalOptions = LayoutOptions.Center,
                                Aspect = Aspect.AspectFit,
                                Margin = new Thickness(0, 10),
                                HeightRequest = 20
                            };

                            Grid.SetColumn(icon, 0);
                            carHambGrid.Children.Add(icon);

                            var titleLabel = new Label()
                            {
                                Text = profileViewTitleArray[x],
                                TextColor = Color.FromHex("#0099db"),
                                FontSize = 12,
                                FontAttributes = FontAttributes.Bold,
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Center,
                                Margin = new Thickness(0, 10)
                            };

                            Grid.SetColumn(titleLabel, 1);
                            carHambGrid.Children.Add(titleLabel);

                            var tb2 = new TouchBox
                            {
                                HorizontalOptions = LayoutOptions.Fill,
                                VerticalOptions = LayoutOptions.Fill,
                            };
                            // The grid was just given two columns, so the tap box spans both the
                            // icon and the title.
                            if (carHambGrid.ColumnDefinitions.Count > 0)
                            {
                                Grid.SetColumnSpan(tb2, carHambGrid.ColumnDefinitions.Count);
                            }
                            tb2.Click += (object e, EventArgs s) =>
                            {
                                App.rootFrame.navigate(getPageById(id));
                            };
                            carHambGrid.Children.Add(tb2);
                        }


                        // The container code is passed along so the caller can place the card by
                        // its size class.
                        Tuple<int, Grid, Grid, int> newTuple = new Tuple<int, Grid, Grid, int>(x, carGrid, carHambGrid, profileViewContainerIdArray[genericProfileId, x]);
                        profileActionCollection.Add(newTuple);                            
                    }
                }

                // Column 0 of the profile's row is returned as the first item, next to the built
                // list.
                return new Tuple<bool, List<Tuple<int, Grid, Grid, int>>>(isProfileViewArray[genericProfileId, 0], profileActionCollection);
            }

            return null;
        }


        /// <summary>
        /// Maps a user's profile number to a table row: 2→4, 9→5, 6→3, 34→0, 35→1, 33→2. Any other
        /// number gives -1.
        /// </summary>
        static private int getGenericProfileId(int input)
        {
            if (input == 2) return 4; //apoderado
            if (input == 9) return 5; //funcionario
            if (input == 6) return 3; //relator
            if (input == 34) return 0; //alumno
            if (input == 35) return 1; //profesor
            if (input == 33) return 2; //exalumno
            return -1; // Si es que no lo encuentra, bajar.
        }

        /// <summary>
        /// Builds the page for a view index. Indexes 4 and 5 both open Asistencia, 1 opens Logros
        /// for the current user's rut, and 0 or any unknown index falls back to Main.
        /// </summary>
        static private ContentView getPageById(int id)
        {
            switch (id)
            {
                case 0: // Main
                    return new Views.Primary.Main();
                case 1:  // Logros
                    return new Views.Primary.Logros(App.thisUser.rut, true, "");
                case 2:  // Horario
                    return new Views.Primary.Horario();
                case 3:  // ejercicios
                    return new Views.Primary.Ejercicios();
                case 4:  // Asistencia
                    return new Views.Primary.Asistencia();
                case 5:  // Asistencia
                    return new Views.Primary.Asistencia();
                case 6:  // Censales
                    return new Views.Primary.Ensayos();
                case 7:  // Ajuste de Materias
                    return new Views.Primary.MateriasV2();
                case 8:  // Materia en Web
                    return new Views.Primary.Materias();
                case 9:
                    return new Views.Primary.Notificaciones();
                case 10:
                    return new Views.Primary.Biblioteca();
                case 11:
                    return new Views.Primary.CCorriente();
                case 12:
                    return new Views.Primary.Datos();
                default:
                    break;
            }
            return new Views.Primary.Main();
        }
    }
}
