/*
 * Drives the app on the phone as PhoneTest sets it up, checking input rules, the alert for each
 * missing or wrong field, and that a refused action leaves the server's data as it was. A test
 * either starts the phone on the login screen or goes through LogIn first. It then taps targets by
 * name, reads whole screen lines with Shows and answers alerts with ShowsAlert. Every read of
 * server.Data takes its lock.
 */
using System.Linq;
using PrinoVia.Views.Primary;
using Xamarin.Forms;
using Xunit;

namespace PrinoVia.Tests
{
    // The rules and error paths of the screens, on the phone.
    public class ScreenRuleTests : PhoneTest
    {
        [Fact]
        public void LoginTakesRutDigitsAndKOnlyUpToNineAndFormatsTheRut()
        {
            phone.Start();
            // Letters other than k are dropped and input stops at nine characters: "12a345678k5"
            // keeps 12345678k, so the trailing 5 is lost, and the last character becomes the check
            // digit after a dash.
            phone.Type("userEntry", "12a345678k5");
            Shows("entry userEntry: \"12.345.678-k\"");
            phone.Type("userEntry", "12345678");
            Shows("entry userEntry: \"1.234.567-8\"");
            phone.Type("userEntry", "21456789K");
            Shows("entry userEntry: \"21.456.789-K\"");
            Entry rut = Application.Current.MainPage.FindByName<Entry>("userEntry");
            // While focused the entry holds the unformatted RUT; pasted text with a letter is
            // taken back to that earlier value.
            rut.Focus();
            rut.Text = "214a56789"; // pasted
            Assert.Equal("21456789K", rut.Text);
            // Twelve typed characters show as ten asterisks.
            phone.Type("pwdEntry", "abcdefghijkl");
            Shows("entry pwdEntry: \"**********\"");
        }

        [Fact]
        public void LoginAlertsForEachMissingOrWrongField()
        {
            phone.Start();
            // The checks run in order: empty RUT, empty password, invalid RUT ("5"), then the
            // server's refusal of a password one character short, after which the login screen
            // stays.
            phone.Tap("Ingresar");
            ShowsAlert("Por favor ingrese su Rut.", "Aceptar");
            phone.Type("userEntry", "5");
            phone.Tap("Ingresar");
            ShowsAlert("Por favor ingrese su Contraseña.", "Aceptar");
            phone.Type("pwdEntry", "clave123");
            phone.Tap("Ingresar");
            ShowsAlert("Por favor ingrese un Rut valido.", "Aceptar");
            phone.Type("userEntry", "123456785");
            phone.Type("pwdEntry", "clave12");
            phone.Tap("Ingresar");
            ShowsAlert("Rut o contraseña incorrecto(s). Por favor intente de nuevo", "Aceptar");
            Assert.StartsWith("== Login", Screen());
        }

        [Fact]
        public void RootFrameStacksEachNewScreenOnceAndStopsAtTheFirst()
        {
            LogIn();
            // A second navigate to the same kind of screen adds nothing, so one goBack returns to
            // the first screen, and goBack there returns false.
            App.rootFrame.navigate(new Biblioteca());
            App.rootFrame.navigate(new Biblioteca());
            Assert.True(App.rootFrame.goBack());
            Shows("Cuenta corriente");
            Assert.False(App.rootFrame.goBack());
        }

        [Fact]
        public void EnsayosDetailsRefusesAFullSalaAndWaitsForAnHour()
        {
            LogIn();
            phone.Tap("Inscripción de Ensayos");
            phone.Tap("Sofía");
            phone.Tap("Ensayos por rendir");
            // Aceptar stays disabled until a sala is chosen; a full sala is refused and Cancelar
            // drops it from the screen.
            phone.Tap("checkEnsayo.png");
            Shows("button Aceptar (disabled)");
            phone.Tap("Sala A-102, de 15:00 a 17:20");
            phone.Tap("Aceptar");
            ShowsAlert("Ha ocurrido un error al tratar de inscribirse al ensayo:\n La sala no tiene cupos disponibles", "Aceptar");
            phone.Tap("Cancelar");
            Assert.DoesNotContain("Sala A-102, de 15:00 a 17:20", Screen());
            lock (server.Data)
            {
                // The refused sign-up leaves the sala's count at 2 and adds no inscription for the
                // student.
                Assert.Equal(2, server.Data.Salas.Single(sala => sala.Evento == 602).Usado);
                Assert.DoesNotContain(server.Data.Inscripciones, sign => sign.Evento == 602 && sign.Rut == "21456789");
            }
        }

        [Fact]
        public void EjercicioViewerCountsUnansweredAsWrongAndCountsOnce()
        {
            LogIn();
            phone.Tap("Ejercicios");
            phone.Tap("LENG.");
            // Passing both questions unanswered counts them as wrong, and stepping through the
            // review does not count them again.
            phone.Tap("NextButton");
            phone.Tap("NextButton");
            Shows("Tuviste 0 preguntas buenas.", "Tuviste 2 preguntas malas.");
            phone.Tap("Revisar respuestas");
            phone.Tap("NextButton");
            Shows("Tuviste 0 preguntas buenas.", "Tuviste 2 preguntas malas.");
        }

        [Fact]
        public void NewNotificationAsksForEachEmptyField()
        {
            LogIn();
            phone.Tap("Notificaciones");
            phone.Tap("Nueva notificación");
            // Recipient, title and message are checked in that order, one alert each, and nothing
            // reaches the server.
            phone.Tap("Enviar");
            ShowsAlert("Por favor selecciona un destinatario.", "Aceptar");
            phone.Pick("toPicker", "Centro de Padres");
            phone.Tap("Enviar");
            ShowsAlert("Por favor introduzca un título.", "Aceptar");
            phone.Type("titleEntry", "Reunión");
            phone.Tap("Enviar");
            ShowsAlert("Por favor introduzca un mensaje.", "Aceptar");
            lock (server.Data)
                Assert.DoesNotContain(server.Data.Notificaciones, noti => noti.Titulo == "Reunión");
        }

        [Fact]
        public void MisDatosRefusesAnEmailWithoutDomainAndSendsNothing()
        {
            LogIn();
            phone.Tap("Menú");
            phone.Tap("Mis datos");
            // A missing domain dot and a missing name before @ are both refused, and the stored
            // email stays unchanged.
            foreach (string email in new[] { "patricia@correo", "@correo.cl" })
            {
                phone.Type("mailEntry", email);
                phone.Tap("Guardar");
                ShowsAlert("Introduce un email correcto.", "Aceptar");
            }
            lock (server.Data)
                Assert.Equal("patricia.rojas@correo.cl", server.Data.Users.Single(user => user.AppId == 1).Email);
        }
    }
}
