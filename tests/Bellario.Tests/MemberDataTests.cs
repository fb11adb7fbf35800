/*
 * Exercises the member's data pages: personal data with zip lookup and language, bills between two
 * dates, documents, and the COVID upload. Most tests open a page with OpenAsMember, change fields,
 * tap a button, and then read back either grid rows or the fake server's data. Grid rows come from
 * Rows, with each row a list of cell views. Files for the picker are written by NewFile and handed
 * over through FilePicker.NextPick before the tap.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Bellario.Tests
{
    public class MemberDataTests : PhoneTest
    {
        static string Text(Page page, string entry) => Phone.Device.Run(() => Find<Entry>(page, entry).Text);

        /// <summary>
        /// Sets both date pickers, taps show, then flattens each grid row into its label texts
        /// joined by " | ", giving date, concept, amount and status.
        /// </summary>
        static string[] Bills(Page page, DateTime from, DateTime to)
        {
            Phone.Device.Run(() => { Find<DatePicker>(page, "txtDateIni").Date = from; Find<DatePicker>(page, "txtDateFin").Date = to; });
            Tap(Find<Button>(page, "btnShow"));
            // Every cell is cast to Label, so a row holding any other view would throw here.
            return Rows(Find<Grid>(page, "grdBilling")).Select(row => string.Join(" | ", row.Select(cell => ((Label)cell).Text))).ToArray();
        }

        static string NewFile(string name, string text)
        {
            // Each call makes its own temporary folder, so two files with the same name do not
            // overwrite each other.
            var file = Path.Combine(Directory.CreateTempSubdirectory("bellario-pick-").FullName, name);
            File.WriteAllText(file, text);
            return file;
        }

        [Fact]
        public void MyDataShowsTheMembersDataAndSavesTheChanges()
        {
            Start();
            var page = OpenAsMember("misdatos");
            // In the screen text, each field value appears in angle brackets on the line after its
            // label.
            Assert.Contains("<Anna Puig Serra>\ne-correu\n<anna.puig@mail.example>\nmòbil\n<600111222>", Screen(page));
            Assert.Contains("codi postal\n<08001>\n<Barcelona>", Screen(page));

            var zip = Find<Entry>(page, "txtzipcode");
            Type(zip, "08201");
            // Leaving the zip field looks the city up: 08201 replaces Barcelona with Sabadell.
            Leave(zip);
            Assert.Equal("Sabadell", Text(page, "txtcity"));
            Type(Find<Entry>(page, "txtmovil"), "699000111");
            Tap(Find<Button>(page, "btnSave"));
            Assert.Contains("Your data has been saved", TopPopup());
            ClosePopup();

            // Opening another page and then misdatos again checks that the saved values survive a
            // reopen.
            Phone.Device.Open("carnet");
            page = Phone.Device.Open("misdatos");
            Phone.Device.Settle();
            Assert.Equal("699000111", Text(page, "txtmovil"));
            Assert.Equal("08201", Text(page, "txtzipcode"));
            Assert.Equal("Sabadell", Text(page, "txtcity"));
        }

        [Fact]
        public void MyDataInANewLanguageRebuildsTheShellInIt()
        {
            Start();
            var page = OpenAsMember("misdatos");
            // Picks the second language. Saving then closes the app once and rebuilds the menu in
            // that language.
            Pick(Find<Picker>(page, "lstIdioma"), 1);
            Tap(Find<Button>(page, "btnSave"));

            Assert.Equal(1, Phone.Device.Quits);
            Assert.Contains("Your data has been saved", TopPopup());
            Assert.Contains("Actualiza tus datos", Phone.Device.Menu());
            ClosePopup();

            page = OpenAsMember("misdatos");
            Assert.Contains("Idioma\n: Español (", Screen(page));
        }

        [Fact]
        public void MyDataKeepsTheCityOfAnUnknownZipAndTheServerRefusesIt()
        {
            Start();
            var page = OpenAsMember("misdatos");
            var zip = Find<Entry>(page, "txtzipcode");
            Type(zip, "99999");
            // An unknown zip keeps the previous city and raises no popup. The refusal comes only
            // from the server when saving.
            Leave(zip);
            Assert.Equal("Barcelona", Text(page, "txtcity"));
            Assert.Empty(Phone.Device.Popups);

            Tap(Find<Button>(page, "btnSave"));
            Assert.IsType<Bellario.Messages.ErrorPage>(Phone.Device.Popups.Single());
            Assert.Contains("(9060) Unknown zip code 99999", TopPopup());
        }

        [Fact]
        public void BillsBetweenTwoDatesShowTheirDateConceptAmountAndStatus()
        {
            Start();
            var page = OpenAsMember("recibos");

            // Amounts use a decimal comma and the euro sign, and dates are day/month/year with
            // leading zeros.
            Assert.Equal(new[] { "05/10/2026 | Quota octubre | 45,00 € | Paid", "05/11/2026 | Quota novembre | 45,00 € | Paid",
                "05/12/2026 | Quota desembre | 45,00 € | Pending" }, Bills(page, new DateTime(2026, 10, 1), new DateTime(2026, 12, 31)));
            Assert.Empty(Phone.Device.Popups);

            FasServer.FasServer.Last.D.MEMBERS[0].BILLS.ForEach(b => b.CONCEPT = "Quota & spa");   // a list that cannot be read shows the error
            // The unreadable list leaves the grid empty rather than keeping the earlier rows.
            Assert.Empty(Bills(page, new DateTime(2026, 10, 1), new DateTime(2026, 12, 31)));
            Assert.IsType<Bellario.Messages.ErrorPage>(Phone.Device.Popups.Single());
        }

        [Fact]
        public void BillsOfOneDayInSlovenianAndNoneFoundShowsAnEmptyGrid()
        {
            Start("Android", ("curlang", "slv"));
            var page = OpenAsMember("recibos");

            // Under slv the date is dot-separated with no leading zero on the day. A range whose
            // start and end are the same day still includes that day's bill.
            Assert.Equal(new[] { "5.11.2026 | Quota novembre | 45,00 € | Paid" }, Bills(page, new DateTime(2026, 11, 5), new DateTime(2026, 11, 5)));
            // A range with no bills gives an empty grid and no error popup.
            Assert.Empty(Bills(page, new DateTime(2025, 1, 1), new DateTime(2025, 12, 31)));
            Assert.Empty(Phone.Device.Popups);
        }

        [Fact]
        public void DocumentsListAndATickedOneOpensFromTheDocumentsFolder()
        {
            Start();
            var page = OpenAsMember("docsuser");
            // Each row holds the tick box, then a timestamp label, then a title label.
            var rows = Rows(Find<Grid>(page, "grdDocs"));
            Assert.Equal(new[] { "2026-01-10 10:12:00 Membership contract", "2026-01-10 10:15:00 Direct debit mandate" },
                rows.Select(row => ((Label)row[1]).Text + " " + ((Label)row[2]).Text));

            var box = (CheckBox)rows[0][0];
            Tick(box);
            // DoNotVerify returns the path even when the folder has not been created.
            var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.DoNotVerify), "contract.pdf");
            Assert.Equal(new[] { file }, Launcher.Launched);
            var seeded = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")))["MEMBERS"][0]["DOCUMENTS"][0]["CONTENTS"];
            // The written file holds exactly the bytes of the first seeded document's base64
            // contents.
            Assert.Equal(Convert.FromBase64String((string)seeded), File.ReadAllBytes(file));
            // The box unticks itself after the document is opened.
            Assert.False(Phone.Device.Run(() => box.IsChecked));
            Assert.Empty(Phone.Device.Popups);
        }

        [Fact]
        public void DocumentGoneFromTheServerShowsAnError()
        {
            Start();
            var page = OpenAsMember("docsuser");
            // The box is taken before the server data changes, so it still refers to the document
            // that is then removed.
            var box = (CheckBox)Rows(Find<Grid>(page, "grdDocs"))[1][0];
            UseData(d => d["MEMBERS"][0]["DOCUMENTS"].AsArray().RemoveAt(1));

            Tick(box);
            Assert.Contains("(9070) Document not found", TopPopup());
            Assert.Empty(Launcher.Launched);
        }

        [Fact]
        public void CovidCertificateIsUploadedAfterTheDeclarationAndJoinsTheDocuments()
        {
            UseData(d => d["SETTINGS"]["COVID"] = true);
            Start();
            Assert.Contains("Certificat COVID", Phone.Device.Menu());
            var page = OpenAsMember("covid");
            var box = Find<CheckBox>(page, "chkCovid");
            var send = Find<Button>(page, "btnEnviar");
            // Send stays disabled until the declaration box is ticked.
            Assert.False(Phone.Device.Run(() => send.IsEnabled));
            Tick(box);
            Assert.True(Phone.Device.Run(() => send.IsEnabled));

            FilePicker.NextPick = NewFile("covid-cert.pdf", "%PDF-1.4 vaccination certificate");
            Tap(send);
            Assert.Contains("(0) Document covid-cert.pdf uploaded", TopPopup());
            // After the upload, both the box and the button are reset.
            Assert.False(Phone.Device.Run(() => box.IsChecked || send.IsEnabled));
            ClosePopup();

            var docs = Phone.Device.Open("docsuser");
            Phone.Device.Settle();
            Assert.Contains("COVID certificate", Screen(docs));
        }

        [Fact]
        public void CovidSendsNothingForACancelledPickOrAnEmptyFile()
        {
            UseData(d => d["SETTINGS"]["COVID"] = true);
            Start();
            var page = OpenAsMember("covid");
            Tick(Find<CheckBox>(page, "chkCovid"));
            // A null NextPick cancels the pick: no popup appears, and the box is unticked.
            FilePicker.NextPick = null;
            Tap(Find<Button>(page, "btnEnviar"));
            Assert.Empty(Phone.Device.Popups);
            Assert.False(Phone.Device.Run(() => Find<CheckBox>(page, "chkCovid").IsChecked));

            Tick(Find<CheckBox>(page, "chkCovid"));
            // An empty file is not sent either.
            FilePicker.NextPick = NewFile("empty.pdf", "");
            Tap(Find<Button>(page, "btnEnviar"));
            Assert.Empty(Phone.Device.Popups);

            var docs = Phone.Device.Open("docsuser");
            Phone.Device.Settle();
            // Only the two seeded documents are listed, so neither attempt added a row.
            Assert.Equal(2, Rows(Find<Grid>(docs, "grdDocs")).Count);
        }
    }
}
