/*
 * Checks the app's rules directly on its own classes, without the phone: how Usuario stores a
 * password, the month and subject colour lookups, NumericEntry's digit filter, the
 * profile-to-action table, how TabbedView keeps its views in step with its childrens list,
 * StorageCore's type check and failed reads, and the code ApiHelper reports for each kind of
 * failure. Only the last test starts a SoapServer. It sets all four App addresses to that server,
 * as PhoneTest does, and creates a new ApiHelper after each change of address.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PCLStorage;
using PrinoVia.Core;
using PrinoVia.Core.CustomRenderers;
using Server;
using Xamarin.Forms;
using Xunit;

namespace PrinoVia.Tests
{
    // The rules the jobs rest on, through the app's own classes.
    public class RuleTests
    {
        [Fact]
        public void PasswordIsKeptInBase64AndReadBack()
        {
            Usuario user = new Usuario();
            user.savePwd("clave123ñ");
            // The exact stored text is fixed here, so any change in how savePwd encodes, including
            // a non-ASCII letter such as ñ, fails this line; getPwd must give back the original.
            Assert.Equal("Y2exhoJuHpFMzP==", user.password);
            Assert.Equal("clave123ñ", user.getPwd());
        }

        [Fact]
        public void CommonFunctionsNameMonthsColourSubjectsAndReformatText()
        {
            Assert.Equal("Enero", CommonFunctions.GetMonthNameEs(1));
            Assert.Equal("Diciembre", CommonFunctions.GetMonthNameEs(12));
            // A known abbreviation maps to a fixed hex colour; an unknown subject such as "ARTE"
            // falls back to white text on a transparent background.
            Assert.Equal(Color.FromHex("#93ff87"), CommonFunctions.GetMateColorByName("MAT."));
            Assert.Equal(Color.FromHex("#961ac2"), CommonFunctions.GetMateBGColorByName("T. LEC. TP."));
            Assert.Equal(Color.White, CommonFunctions.GetMateColorByName("ARTE"));
            Assert.Equal(Color.Transparent, CommonFunctions.GetMateBGColorByName("ARTE"));
            // The input holds the literal escapes backslash-r backslash-n, not control characters;
            // the expected line break is Environment.NewLine, so it differs between platforms.
            Assert.Equal("uno" + Environment.NewLine + "dos", CommonFunctions.ReformatString("uno\\r\\ndos"));
        }

        [Fact]
        public void NumericEntryTakesBackAnythingButADigit()
        {
            NumericEntry entry = new NumericEntry();
            // This first value must be accepted, since it is the value restored when the next one
            // is refused.
            entry.Text = "98";
            // A value with any non-digit is taken back whole to the earlier text rather than
            // stripped.
            entry.Text = "98x";
            Assert.Equal("98", entry.Text);
            entry.Text = "987";
            Assert.Equal("987", entry.Text);
            entry.Text = "9x87";
            Assert.Equal("987", entry.Text);
        }

        [Fact]
        public void ProfileActionsFollowTheProfileTable()
        {
            // apoderado: every action; Asistencia (5) has no menu entry, Biblioteca, Cuenta corriente and Mis datos
            // have no tile of their own (-1)
            var guardian = ProfileCore.getProfileActions(2);
            Assert.True(guardian.Item1);
            // Item1 of each action is its number, and the sequences are compared position by
            // position, so the table's order matters as well as its contents.
            Assert.Equal(Enumerable.Range(1, 12), guardian.Item2.Select(a => a.Item1));
            Assert.Equal(new[] { 1, 1, 1, 1, 0, 0, 1, 1, 0, -1, -1, -1 }, guardian.Item2.Select(a => a.Item4));
            Assert.Equal(new[] { 5 }, guardian.Item2.Where(a => a.Item3 == null).Select(a => a.Item1));

            // Profile 9 gets a subset without 3, 10 and 12, and the same action can carry another
            // tile value: action 4 is 1 for profile 2 but -1 here.
            var staff = ProfileCore.getProfileActions(9);
            Assert.Equal(new[] { 1, 2, 4, 5, 6, 7, 8, 9, 11 }, staff.Item2.Select(a => a.Item1));
            Assert.Equal(new[] { 1, 1, 1, -1, 1, -1, -1, 0, 1 }, staff.Item2.Select(a => a.Item4));

            // Profile 34 gives false with an empty list, while an unknown profile such as 7 gives
            // null, so callers meet two different empty answers.
            var student = ProfileCore.getProfileActions(34);
            Assert.False(student.Item1);
            Assert.Empty(student.Item2);

            Assert.Null(ProfileCore.getProfileActions(7));
        }

        [Fact]
        public void TabbedViewShowsOneTabAtATimeAsTabsComeAndGo()
        {
            // Adding to childrens adds each view to the layout; only the first tab is visible
            // until updateContent picks another index.
            TabbedView tabs = new TabbedView();
            Label first = new Label(), second = new Label(), third = new Label(), fourth = new Label();
            tabs.childrens.Add(new TabbedViewContent { title = "Sofía", content = first });
            tabs.childrens.Add(new TabbedViewContent { title = "Tomás", content = second });
            Assert.True(first.IsVisible);
            Assert.False(second.IsVisible);

            tabs.updateContent(1);
            Assert.False(first.IsVisible);
            Assert.True(second.IsVisible);

            tabs.childrens.Add(new TabbedViewContent { title = "Patricia", content = third });
            tabs.childrens.RemoveAt(0);
            // After removing index 0, the content grid holds the remaining views in list order.
            Grid contents = (Grid)second.Parent;
            Assert.Equal(new View[] { second, third }, contents.Children);
            // Walks up from the grid to its parent StackLayout, whose first child is a ScrollView
            // holding the titles; each title is a Grid whose third child is its Button, so
            // clicking title 1 shows the third view.
            StackLayout titles = (StackLayout)((ScrollView)((StackLayout)contents.Parent).Children[0]).Content;
            ((Button)((Grid)titles.Children[1]).Children[2]).SendClicked();
            Assert.True(third.IsVisible);
            Assert.False(second.IsVisible);

            // Replacing an item swaps its view at the same position, and Clear empties both the
            // content grid and the titles.
            tabs.childrens[0] = new TabbedViewContent { title = "Tomás", content = fourth };
            Assert.Equal(new View[] { fourth, third }, contents.Children);
            tabs.childrens.Clear();
            Assert.Empty(contents.Children);
            Assert.Empty(titles.Children);
        }

        [Fact]
        public async Task StorageRefusesTheWrongTypeAndReadsNothingFromAMissingOrBrokenFile()
        {
            string path = Path.Combine(Path.GetTempPath(), "prinovia-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            IFolder folder = await FileSystem.Current.GetFolderFromPathAsync(path);
            Usuario user = new Usuario { rut = "12345678", nombre = "Patricia Rojas Soto" };

            // A type that does not match the object makes the save return false and write nothing,
            // so the next read of the missing file gives null.
            Assert.False(await StorageCore.GenericSaveObject(user, "user.json", folder, typeof(Children)));
            Assert.Null(await StorageCore.GenericGetObject("user.json", folder, typeof(Usuario)));

            // A truncated JSON file also reads as null instead of throwing.
            File.WriteAllText(Path.Combine(path, "user.json"), "{ \"rut\": ");
            Assert.Null(await StorageCore.GenericGetObject("user.json", folder, typeof(Usuario)));

            Assert.True(await StorageCore.GenericSaveObject(user, "user.json", folder, typeof(Usuario)));
            Assert.Equal("Patricia Rojas Soto", ((Usuario)await StorageCore.GenericGetObject("user.json", folder, typeof(Usuario))).nombre);
            Directory.Delete(path, true);
        }

        [Fact]
        public async Task ApiHelperAnswersEachFailureWithItsCode()
        {
            using (SoapServer server = new SoapServer())
            {
                App.RaldarexWsIp = App.CalrazoWsIp = App.SecWsIp = App.DesaIp = server.BaseUrl;
                ApiHelper api = new ApiHelper();

                // Each failure has its own code: -3 for a wrong password and -2 for a reply with
                // no rows, while an error reply passes on its own code, 404.
                var wrongPassword = await api.Login("12345678", "5", "clave");
                Assert.Equal(-3, wrongPassword.RespCode);
                Assert.False(wrongPassword.IsSuccess);

                var noRows = await api.GetHorario("12345678");
                Assert.Equal(-2, noRows.RespCode);

                var errorReply = await api.GetUserId("99999999");
                Assert.Equal((false, 404), (errorReply.IsSuccess, errorReply.RespCode));

                // Only two addresses now point to a path that does not exist; the same failure
                // gives -1 from GetHorario but -9 from ModifyUser.
                App.RaldarexWsIp = App.CalrazoWsIp = server.BaseUrl + "nowhere/";
                api = new ApiHelper();
                Assert.Equal(-1, (await api.GetHorario("21456789")).RespCode);
                Assert.Equal(-9, (await api.ModifyUser(new Usuario { id = 1 })).RespCode);
            }
        }
    }
}
