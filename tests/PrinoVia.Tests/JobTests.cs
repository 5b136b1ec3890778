using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Runtime;
using Device;
using PCLStorage;
using PrinoVia.Core;
using PrinoVia.Views.Secondary;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace PrinoVia.Tests
{
    // One test a job (DESIGN.md's list), driven on the phone as a user would, against the server stand-in.
    public class JobTests : PhoneTest
    {
        /// <summary>
        /// Walks the logical tree depth first, parent before children. It drops any VisualElement
        /// whose IsVisible is false along with its whole subtree, so a hidden StackLayout hides
        /// every Label inside it. Elements that are not VisualElements are always returned.
        /// </summary>
        static IEnumerable<Element> Visible(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                yield break;
            yield return element;
            foreach (Element child in element.LogicalChildren.SelectMany(Visible))
                yield return child;
        }

        /// <summary>
        /// Last throws when no record of that kind exists, so a missing activity or notification
        /// fails the test here rather than as a null dereference later.
        /// </summary>
        DeviceRecord LastRecord(string kind) => DeviceLog.Records.Last(record => record.Kind == kind);

        [Fact]
        public void Job01StartShowsLoginThenLogsTheSavedUserInByItself()
        {
            LogIn();
            // Starting the app again after LogIn must land on the dashboard with no typing, as the
            // RootFrame header and the user's name show.
            phone.Start();
            Assert.StartsWith("== RootFrame", Screen());
            Shows("Patricia Rojas Soto", "Mis Logros");
        }

        [Fact]
        public void Job02LogInSavesTheUserAndRegistersTheDevice()
        {
            phone.Start();
            Assert.StartsWith("== Login", Screen());
            phone.Type("userEntry", "123456785");
            phone.Type("pwdEntry", "clave123");
            phone.Tap("Ingresar");

            Assert.StartsWith("== RootFrame", Screen());
            // The saved user is written to the local folder under the test's storage root.
            Assert.Contains("Patricia Rojas Soto", File.ReadAllText(Path.Combine(storage, "local", "savedUser.json")));
            lock (server.Data)
            {
                Assert.Contains(server.Data.Dispositivos, device => device.Usuario == 1 && device.Tipo == "Android" && device.Token != "");
                Assert.NotNull(server.Data.Users.Single(user => user.Nombre.StartsWith("Tomás")).AppId);
            }
        }

        [Fact]
        public void Job03DashboardShowsTheTilesAndMenuOfTheUsersProfiles()
        {
            LogIn();
            Shows("Patricia Rojas Soto", "Mis Logros", "Inscripción de Ensayos 0/0", "Cuenta corriente", "Notificaciones 1",
                "Matrículas 2027 abiertas: 10% de descuento hasta el 31 de enero.");
            // "Mis datos" lives only in the menu, so it must not appear before the menu is opened.
            Assert.DoesNotContain("Mis datos", Screen());

            phone.Tap("Menú");
            Shows("Biblioteca", "Mis datos", "button Cerrar sesión");
        }

        [Fact]
        public void Job04MisLogrosShowsEachChildsProgressAndTheScoresOfAnArea()
        {
            LogIn();
            phone.Tap("Mis Logros");
            phone.Tap("Sofía");
            Shows("583", "6", "MAT. 520 610 90", "LENG. 600 640 40");

            phone.Tap("MAT. 520 610 90");
            Shows("520", "580", "610");
        }

        [Fact]
        public void Job05MiHorarioPutsEachBlockInItsDayAndHour()
        {
            LogIn();
            phone.Tap("Mi Horario");
            phone.Tap("Sofía");

            // Each BIOL. label sits in a cell whose parent is a day column StackLayout. The day is
            // that column's Grid column, and the hour is the cell's child index integer-divided by
            // 2, plus 1. A cell at index 4 in column 3 gives 4 / 2 + 1 = 3, so (3, 3).
            var blocks = Visible(Application.Current.MainPage).OfType<Label>().Where(label => label.Text == "BIOL.")
                .Select(label => (Grid.GetColumn(label.Parent.Parent), ((StackLayout)label.Parent.Parent).Children.IndexOf((View)label.Parent) / 2 + 1));
            // The blocks come in tree order, so they are sorted by column before they are
            // compared.
            Assert.Equal(new[] { (3, 3), (6, 1) }, blocks.OrderBy(block => block.Item1));
        }

        [Fact]
        public void Job06EjerciciosAsksTheQuestionsOfASubjectAndGivesTheResult()
        {
            LogIn();
            phone.Tap("Ejercicios");
            // Opens a viewer straight away and leaves it before its questions load. The later run
            // of MAT. must still show its own questions normally.
            App.rootFrame.navigate(new EjercicioViewer(new EjercicioClass { materiaName = "MAT." }));
            phone.Tap("Salir"); // before its questions have come
            phone.Tap("MAT.");
            Shows("Pregunta 1 de 3.", "¿Cuánto es 3 · 4 + 2?");
            TapNamed("14");
            phone.Tap("NextButton");
            TapNamed("2");
            phone.Tap("NextButton");
            phone.Tap("NextButton");
            // 14 is the right answer to 3 · 4 + 2, so it counts as good. The answer 2 and the
            // third question, which gets no answer, count as bad, giving 1 and 2.
            Shows("Tuviste 1 preguntas buenas.", "Tuviste 2 preguntas malas.", "Resultados.");
        }

        [Fact]
        public void Job07AsistenciaShowsEachChildsAttendance()
        {
            LogIn();
            phone.Tap("Asistencia");
            Shows("88%", "42 de 48", "MAT.", "90%", "BIOL.", "75%");
            phone.Tap("Tomás");
            Shows("79%", "22 de 28", "HIST.", "100%");
        }

        [Fact]
        public void Job08EnsayosSignsUpForASalaAndCancels()
        {
            LogIn();
            phone.Tap("Inscripción de Ensayos");
            phone.Tap("Sofía");
            phone.Tap("Ensayos por rendir");
            // The sala choice is opened, cancelled and opened again. The single-request check
            // after confirmation depends on this repeat.
            phone.Tap("checkEnsayo.png");
            phone.Tap("Cancelar");
            phone.Tap("checkEnsayo.png");
            phone.Tap("Sala A-101, de 09:00 a 11:20");
            // The request log starts just before Aceptar, so only requests made from the
            // confirmation on are counted.
            StringWriter requests = new StringWriter();
            server.Log = requests;
            phone.Tap("Aceptar");
            ShowsAlert("Se ha inscrito correctamente al ensayo.", "Aceptar");
            Shows("9 de Enero de 09:00-11:20. Sala A-101");
            // the sign-ups are read again once, not once for each time the choice was opened
            Assert.Single(requests.ToString().Split('\n'), line => line.Contains("App_ws_SimulacrosInscritosAlumno"));
            lock (server.Data)
            {
                Assert.Contains(server.Data.Inscripciones, sign => sign.Rut == "21456789" && sign.Evento == 601);
                // Signing up must raise the sala's used count to 13.
                Assert.Equal(13, server.Data.Salas.Single(sala => sala.Evento == 601).Usado);
            }

            phone.Tap("cancelIcon.png");
            ShowsAlert("Se ha desinscrito correctamente del ensayo.", "Aceptar");
            lock (server.Data)
                Assert.DoesNotContain(server.Data.Inscripciones, sign => sign.Rut == "21456789" && sign.Evento == 601);
        }

        [Fact]
        public void Job09MaterialesDeClasesDownloadsAndOpensAClassMaterial()
        {
            LogIn();
            phone.Tap("Materiales de Clases");
            phone.Tap("Preuniversitario PAES 2026");
            phone.Tap("Matemática");
            phone.Tap("Clases regulares");
            phone.Tap("downloadIcon.png");
            string file = Path.Combine(storage, "sd", "Raldarex", "materiales", "guia_1_algebra.pdf");
            lock (server.Data)
                Assert.Equal(server.Data.Archivos["Materiales/guia_1_algebra.pdf"], File.ReadAllText(file));

            phone.Tap("openIcon.png");
            Assert.Equal("file://" + file, LastRecord("activity").Intent.Data.ToString());
            Assert.Equal("application/pdf", LastRecord("activity").Intent.Type);
        }

        [Fact]
        public void Job10MaterialesDeLaWebDownloadsAndOpensAWebMaterial()
        {
            LogIn();
            phone.Tap("Materiales de la Web");
            phone.Tap("MAT.");
            Shows("Formulario de geometría", "Tabla de productos notables");
            phone.Tap("downloadIcon.png");
            phone.Tap("openIcon.png");
            Assert.EndsWith("/sd/Raldarex/materiales/formulario_geometria.pdf", LastRecord("activity").Intent.Data.ToString());
            Assert.True(File.Exists(Path.Combine(storage, "sd", "Raldarex", "materiales", "formulario_geometria.pdf")));

            // the main thread stays free while a download runs
            IFolder folder = FileSystem.Current.LocalStorage;
            // The download is called directly, outside any screen. It must not have completed on
            // return, so the work is not done synchronously on the main thread.
            Task<bool> download = DependencyService.Get<ICommonFunctions>().DownloadFile(server.BaseUrl + "Materiales/guia_1_algebra.pdf", "guia.pdf", folder);
            Assert.False(download.IsCompleted);
            // RunUntilIdle can return while the download is still running elsewhere, so the loop
            // keeps pumping until the task completes; its true or false result is ignored.
            while (!download.IsCompleted)
                MainThread.Current.RunUntilIdle(Phone.IdleTimeout);
            lock (server.Data)
                Assert.Equal(server.Data.Archivos["Materiales/guia_1_algebra.pdf"], File.ReadAllText(Path.Combine(storage, "local", "guia.pdf")));
        }

        [Fact]
        public void Job11NotificacionesMarksTheListReadAndSendsANewOne()
        {
            LogIn();
            phone.Tap("Notificaciones 1");
            Shows("Pago de cuotas", "No leída", "Bienvenida", "Leída");
            lock (server.Data)
                Assert.All(server.Data.Notificaciones.SelectMany(noti => noti.Destinos).Where(to => to.Rut == "12345678"), to => Assert.True(to.Leido));

            phone.Tap("Nueva notificación");
            phone.Pick("toPicker", "Centro de Padres");
            phone.Type("titleEntry", "Reunión");
            phone.Type("msgEditor", "Mañana a las 19:00");
            phone.Tap("Enviar");
            ShowsAlert("Se ha enviado la notificación.", "Aceptar");
            lock (server.Data)
                Assert.Equal(new[] { "12345678", "15678903" }, server.Data.Notificaciones.Single(noti => noti.Titulo == "Reunión").Destinos.Select(to => to.Rut));
            phone.Back();
            // After going back, the dashboard's counter must drop from 1 to 0.
            Shows("Notificaciones 0");
        }

        [Fact]
        public void Job12BibliotecaOpensABookOfASubject()
        {
            LogIn();
            phone.Tap("Menú");
            phone.Tap("Biblioteca");
            phone.Tap("Química");
            phone.Tap("Libro Química");
            // The launched URI keeps the book's path percent-encoded, both the spaces and the
            // accented letter.
            Assert.Equal("http://portal.library.example/Libros_2018/LIBRO%20QU%C3%8DMICA%20completo%202018.pdf", LastRecord("activity").Intent.Data.ToString());
            phone.Tap("Química");
            // Tapping the subject a second time collapses it and hides the book.
            Assert.DoesNotContain("Libro Química", Screen());
        }

        [Fact]
        public void Job13CuentaCorrienteShowsPaidAndPendingCuotasAndPays()
        {
            LogIn();
            phone.Tap("Cuenta corriente");
            Shows("1001 Sofía Muñoz Rojas", "1002 Sofía Muñoz Rojas");
            phone.Tap("1001 Sofía Muñoz Rojas");
            string screen = Screen();
            int pending = screen.IndexOf("Cuotas pendientes");
            // The paid date must come before the "Cuotas pendientes" heading and the pending one
            // after it. The whole screen is passed as the failure message.
            Assert.True(screen.IndexOf("06/10/2026") < pending && pending < screen.IndexOf("05/11/2026"), screen);

            phone.Tap("Pagar");
            // The payment link carries the tapped 1001 and the user's 12345678.
            Assert.Equal("https://portal.example/gnr/gnrpagos2PR_2.asp?NP=1001&RR=12345678", LastRecord("activity").Intent.Data.ToString());
        }

        [Fact]
        public void Job14MisDatosSendsTheNewEmailAndPhoneAndKeepsThem()
        {
            LogIn();
            phone.Tap("Menú");
            phone.Tap("Mis datos");
            Shows("12.345.678-5", "Patricia Rojas Soto", "14/05/1978");
            phone.Type("mailEntry", "patricia@nuevo.cl");
            phone.Type("phoneEntry", "56987654320");
            phone.Tap("Guardar");
            // The 11-digit number is refused and the 9-digit one is accepted. The server stores it
            // as the number 987654320.
            ShowsAlert("Introduce un teléfono correcto.", "Aceptar");
            phone.Type("phoneEntry", "987654320");
            phone.Tap("Guardar");
            ShowsAlert("Se han modificado correctamente sus datos.", "Aceptar");
            lock (server.Data)
                Assert.Equal(("patricia@nuevo.cl", 987654320), server.Data.Users.Where(user => user.AppId == 1).Select(user => (user.Email, user.Telefono)).Single());

            // After a restart, the form must show the saved email again.
            phone.Start();
            phone.Tap("Menú");
            phone.Tap("Mis datos");
            Shows("entry mailEntry: \"patricia@nuevo.cl\"");
        }

        [Fact]
        public void Job15LogOutAsksAndForgetsTheUser()
        {
            LogIn();
            // Holds the dashboard frame from before logout so its menu rows can be compared with
            // the next user's.
            RootFrame loggedOutFrame = App.rootFrame;
            phone.Tap("Menú");
            phone.Tap("Cerrar sesión");
            // Cancelling the question must leave the user on the dashboard.
            phone.Answer("Cancelar");
            Assert.StartsWith("== RootFrame", Screen());

            phone.Tap("Cerrar sesión");
            phone.Answer("Salir");
            Assert.StartsWith("== Login", Screen());
            // Logging out deletes the token file but leaves savedUser.json empty rather than
            // deleted.
            Assert.False(File.Exists(Path.Combine(storage, "local", "savedToken.json")));
            Assert.Equal("", File.ReadAllText(Path.Combine(storage, "local", "savedUser.json")));

            // the next user gets their own dashboard, and a menu with their entries once each
            phone.Type("userEntry", "156789038");
            phone.Type("pwdEntry", "relator1");
            phone.Tap("Ingresar");
            Shows("Andrés Fuentes Lara", "Materiales de la Web");
            Assert.DoesNotContain("Cuenta corriente", Screen());
            phone.Tap("Menú");
            // hambActionGrids is static and shared across frames. The next user's menu must show
            // Notificaciones once, hold 5 rows, and contain none of the old frame's rows, so the
            // list is rebuilt rather than appended to.
            Assert.Single(Screen().Split('\n'), line => line.EndsWith("] Notificaciones"));
            Assert.Equal(5, RootFrame.hambActionGrids.Count);
            Assert.DoesNotContain(loggedOutFrame.FindByName<StackLayout>("hambActionStack").Children, RootFrame.hambActionGrids.Contains);
            Assert.DoesNotContain("Mis datos", Screen());
        }

        [Fact]
        public void Job16BackReturnsToThePreviousScreenAndClosesTheAppAtTheFirst()
        {
            LogIn();
            phone.Tap("Mis Logros");
            phone.Tap("Sofía");
            phone.Tap("MAT. 520 610 90");
            phone.Back();
            Shows("Pruebas rendidas");
            phone.Back();
            Shows("Cuenta corriente");
            // Back from the first screen must kill the process; before that, the phone must not be
            // closed.
            Assert.False(phone.Closed);
            phone.Back();
            Assert.True(DeviceLog.ProcessKilled);
        }

        [Fact]
        public void Job17TheTestButtonPostsAnAndroidNotification()
        {
            LogIn();
            phone.Tap("Notificación de prueba");
            DeviceRecord notification = LastRecord("notification");
            // The test button's notification must carry this title and text.
            Assert.Equal(("Test", "Prueba desde Android"), (notification.Title, notification.Text));
        }
    }
}
