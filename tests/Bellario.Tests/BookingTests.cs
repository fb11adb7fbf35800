/*
 * Tests booking, cancelling and QR check-in of club sessions on the simulated phone, on both
 * Android and iOS. Booked and UseData seed the server's data before Start. The tests then pick a
 * club and search to fill the grdreservas grid, tick or tap rows, and press the action button. A
 * row is an array of views whose first cell is the selection control and whose later cells are
 * Labels, read through Text on the device thread. Outcomes are read from the single popup, from
 * the grid after a fresh search, or from the navigation stack for the Android scanner page.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Bellario.Messages;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;
using DataGrid = DataGridSam.DataGrid;
using KitCheckBox = Plugin.InputKit.Shared.Controls.CheckBox;

namespace Bellario.Tests
{
    public class BookingTests : PhoneTest
    {
        /// <summary>
        /// This is computed once when the class loads, in the yyyy-MM-dd form that both the seeded
        /// bookings and the popup texts use.
        /// </summary>
        static readonly string Today = DateTime.Today.ToString("yyyy-MM-dd");

        /// <summary>
        /// The cell is cast to Label, so this must not be given a row's first cell, which holds the
        /// selection control.
        /// </summary>
        static string Text(View cell) => Phone.Device.Run(() => ((Label)cell).Text);

        /// <summary>
        /// Finds the one row with a cell after the first that reads the activity; Single throws
        /// when no row or several rows match, so the test fails there.
        /// </summary>
        static View[] Row(Page page, string activity) => Rows(Find<DataGrid>(page, "grdreservas")).Single(r => r.Skip(1).Any(c => Text(c) == activity));

        /// <summary>Seeds anna's bookings of today's club 01 sessions; with birthday, today is also her birthday.</summary>
        void Booked(string[] refs, bool birthday = false) => UseData(d =>
        {
            // Replaces all bookings with one per ref for member 100234 at club 01 on today's date.
            d["BOOKINGS"] = new JsonArray(refs.Select(r => (JsonNode)new JsonObject
                { ["PERSON_ID"] = "100234", ["CLUB_CODE"] = "01", ["REF"] = r, ["DATE"] = Today }).ToArray());
            if (birthday)
                d["MEMBERS"][0]["BIRTH_DATE"] = DateTime.Today.ToString("1985-MM-dd");
        });

        /// <summary>Picks a club on the booking page and searches today's sessions.</summary>
        static void Search(Page page, int club)
        {
            Pick(Find<Picker>(page, "lstCentres"), club);
            Tap(Find<Button>(page, "btnShow"));
        }

        [Fact]
        public void AndroidBooksAnActivityAndTakesItsPlace()
        {
            Start();
            var page = OpenAsMember("reservas");
            Assert.Contains("Club Centre", Screen(page));

            Search(page, 0);
            var pilates = Row(page, "Pilates");
            // Column 4 holds the free places: 12 before booking and 11 after, one taken by this
            // booking.
            Assert.Equal("12", Text(pilates[4]));
            var book = Find<Button>(page, "btnReservar");
            Assert.False(book.IsEnabled);
            Tick((CheckBox)pilates[0]);
            Assert.True(book.IsEnabled);
            Tap(book);

            Assert.IsType<OkPage>(Phone.Device.Popups.Single());
            Assert.Contains("Booked for " + Today + ": Pilates", TopPopup());
            // After a booking the grid stays empty until the next search.
            Assert.Empty(Rows(Find<DataGrid>(page, "grdreservas")));
            ClosePopup();
            Tap(Find<Button>(page, "btnShow"));
            Assert.Equal("11", Text(Row(page, "Pilates")[4]));
        }

        [Fact]
        public void IosBooksAnActivityAndTakesItsPlace()
        {
            Start("iOS");
            var page = OpenAsMember("reservas");
            Assert.IsType<views.ReservasIOS>(page);

            Search(page, 0);
            // On iOS a row is chosen by tapping its first cell rather than by ticking a checkbox.
            TapView(Row(page, "Zumba")[0]);
            Tap(Find<Button>(page, "btnReservar"));

            Assert.Contains("Booked for " + Today + ": Zumba", TopPopup());
            ClosePopup();
            Tap(Find<Button>(page, "btnShow"));
            Assert.Equal("1", Text(Row(page, "Zumba")[4]));
        }

        [Fact]
        public void SearchNeedsAClubAndFullSessionsCannotBeTicked()
        {
            Start();
            var page = OpenAsMember("reservas");
            Tap(Find<Button>(page, "btnShow"));
            Assert.IsType<ErrorPage>(Phone.Device.Popups.Single());
            // Searching with no club picked gives an error popup instead of a search.
            Assert.Contains("Falten dades", TopPopup());
            ClosePopup();

            Search(page, 1);
            Assert.Contains("Pool closed for maintenance on Sundays.", Screen(page));
            Search(page, 0);
            // Aquagym is full in the seeded data, so its selection is disabled, while Pilates,
            // which has places, stays enabled.
            Assert.False(Row(page, "Aquagym")[0].IsEnabled);
            Assert.True(Row(page, "Pilates")[0].IsEnabled);
            Phone.Device.Run(() => Find<DatePicker>(page, "txtDate").Date = DateTime.Today.AddDays(1));
            // Changing the date clears the grid without a new search.
            Assert.Empty(Rows(Find<DataGrid>(page, "grdreservas")));
        }

        [Fact]
        public void AndroidRoomTypeFilterKeepsHiddenTicks()
        {
            Start();
            var page = OpenAsMember("reservas");
            Search(page, 0);
            Tick((CheckBox)Row(page, "Pilates")[0]);

            Pick(Find<Picker>(page, "lstTipus"), 1);   // Piscina
            var grid = Find<DataGrid>(page, "grdreservas");
            // Picker index 1 keeps only the pool session. Index 0 shows all sessions again, with
            // the Pilates tick and the enabled button kept from before the filter.
            Assert.Equal(new[] { "Aquagym" }, Rows(grid).Select(r => Text(r[1])));
            Pick(Find<Picker>(page, "lstTipus"), 0);   // Totes
            Assert.True(((CheckBox)Row(page, "Pilates")[0]).IsChecked);
            Assert.True(Find<Button>(page, "btnReservar").IsEnabled);
        }

        [Fact]
        public void AndroidFullSessionWithWaitingListCanBeTickedIosNot()
        {
            UseData(d => d["CLUBS"][0]["WAITING_QUEUE"] = true);
            Start();
            var page = OpenAsMember("reservas");
            Search(page, 0);
            // With the club's waiting queue on, Android lets the full session be ticked; iOS below
            // still disables it.
            Assert.True(Row(page, "Aquagym")[0].IsEnabled);

            Start("iOS");
            page = OpenAsMember("reservas");
            Assert.Equal(0, Find<Picker>(page, "lstCentres").SelectedIndex);   // the club chosen last
            Tap(Find<Button>(page, "btnShow"));
            Assert.False(Row(page, "Aquagym")[0].IsEnabled);
        }

        [Fact]
        public void BookingTwiceShowsTheServersRefusal()
        {
            Booked(new[] { "1234" });
            Start();
            var page = OpenAsMember("reservas");
            Search(page, 0);
            Tick((CheckBox)Row(page, "Pilates")[0]);
            Tap(Find<Button>(page, "btnReservar"));

            Assert.IsType<ErrorPage>(Phone.Device.Popups.Single());
            // The seeded booking of ref 1234 makes the server refuse a second booking of that
            // session with code 9022.
            Assert.Contains("(9022) Pilates 09:30: already booked", TopPopup());
        }

        [Fact]
        public void AndroidListsAndCancelsReservations()
        {
            Booked(new[] { "1234", "1270" });
            Start();
            var page = OpenAsMember("anulaciones");
            Tap(Find<Button>(page, "btnShow"));
            var grid = Find<DataGrid>(page, "grdreservas");
            var rows = Rows(grid);
            // After the selection cell, a row lists the date as dd/MM/yyyy, the time, the activity
            // and the club; the 09:30 Pilates is the first row.
            Assert.Equal(new[] { DateTime.Today.ToString("dd/MM/yyyy"), "09:30", "Pilates", "Club Centre" }, rows[0].Skip(1).Select(Text));
            var cancel = Find<Button>(page, "btnAnular");
            Assert.False(cancel.IsEnabled);
            Tick((CheckBox)rows[0][0]);
            Assert.True(cancel.IsEnabled);
            Tap(cancel);

            Assert.IsType<OkPage>(Phone.Device.Popups.Single());
            Assert.Contains("Cancelled: Pilates 09:30", TopPopup());
            ClosePopup();
            // Only the uncancelled Zumba booking remains, with its activity in column 3.
            Assert.Equal(new[] { "Zumba" }, Rows(grid).Select(r => Text(r[3])));
        }

        [Fact]
        public void IosListsAndCancelsReservations()
        {
            Booked(new[] { "1270" });
            Start("iOS");
            var page = OpenAsMember("anulaciones");
            Assert.IsType<views.AnulacionesIOS>(page);
            Tap(Find<Button>(page, "btnShow"));
            var grid = Find<DataGrid>(page, "grdreservas");
            TapView(Rows(grid).Single()[0]);
            var cancel = Find<Button>(page, "btnAnular");
            Assert.True(cancel.IsEnabled);
            Tap(cancel);

            Assert.Contains("Cancelled: Zumba 19:30", TopPopup());
            ClosePopup();
            Assert.Empty(Rows(grid));
            Assert.Empty(Phone.Device.Popups);
            Tap(Find<Button>(page, "btnShow"));
            // With no bookings left, a new search shows the server's 9033 error.
            Assert.Contains("(9033) You have no bookings", TopPopup());
        }

        [Fact]
        public void IosReservationsThatCannotBeReadShowTheError()
        {
            Booked(new[] { "1270" });
            // Edits the session's name directly in the last server instance's data, to one with an
            // ampersand. The page must then show an error popup and no rows.
            FasServer.FasServer.Last.D.SESSIONS.Single(s => s.CLUB_CODE == "01" && s.REF == "1270").NAME = "Body & Mind";
            Start("iOS");
            var page = OpenAsMember("anulaciones");
            Tap(Find<Button>(page, "btnShow"));

            Assert.IsType<ErrorPage>(Phone.Device.Popups.Single());
            Assert.Empty(Rows(Find<DataGrid>(page, "grdreservas")));
        }

        [Fact]
        public void AndroidChecksInByQr()
        {
            Booked(new[] { "1234" });
            Start();
            var page = OpenAsMember("qrcheckin");
            Tap(Find<Button>(page, "btnQR"));
            Assert.IsType<ZXingScannerPage>(Phone.Device.Run(() => Phone.Device.Shell.Navigation.NavigationStack.Last()));
            // The camera sees the code twice before the first result is handled: one check-in is sent.
            Assert.True(Phone.Device.Run(() => Camera.Show("01@" + DateTime.Today.Year + "@1234") && Camera.Show("01@" + DateTime.Today.Year + "@1234")));
            Phone.Device.Settle();
            // Show returns false once the scanner has stopped watching, and the navigation stack
            // no longer ends in the scanner page.
            Assert.False(Camera.Show("01@" + DateTime.Today.Year + "@1234"));   // the scanner is gone
            Assert.IsNotType<ZXingScannerPage>(Phone.Device.Run(() => Phone.Device.Shell.Navigation.NavigationStack.Last()));

            Assert.IsType<OkPage>(Phone.Device.Popups.Single());
            Assert.Contains("Check-in done: Pilates 09:30", TopPopup());
            // The popup's happy image stays hidden when it is not the member's birthday; the iOS
            // birthday test sees it shown.
            Assert.False(Find<Image>(Phone.Device.Popups.Single(), "happy").IsVisible);
        }

        [Fact]
        public void IosChecksInByQrWithBirthdayWishes()
        {
            Booked(new[] { "1234" }, birthday: true);
            Start("iOS");
            var page = OpenAsMember("qrcheckin");
            Tap(Find<Button>(page, "btnQR"));
            Assert.IsType<views.ScannerPage>(Phone.Device.Popups.Single());
            // Check-in codes take the form club@year@ref, here club 01 and session ref 1234.
            Camera.Show("01@" + DateTime.Today.Year + "@1234");
            Phone.Device.Settle();

            Assert.IsType<OkPage>(Phone.Device.Popups.Single());
            Assert.Contains("Happy birthday", TopPopup());
            Assert.True(Find<Image>(Phone.Device.Popups.Single(), "happy").IsVisible);
        }

        [Fact]
        public void CheckInIsRefusedWithoutBookingOrTwice()
        {
            Booked(new[] { "1234" });
            Start("iOS");
            var page = OpenAsMember("qrcheckin");
            var scan = Find<Button>(page, "btnQR");
            Tap(scan);
            ClosePopup();   // the scanner closed without a code: nothing is sent
            Assert.Empty(Phone.Device.Popups);

            // In turn this scans a session with no booking (9041), the booked session (done), and
            // the booked session again (9042), closing each answer before the next scan.
            foreach (var (code, answer) in new[] { ("1270", "(9041) You have no booking"), ("1234", "Check-in done"), ("1234", "(9042) Check-in for Pilates") })
            {
                Tap(scan);
                Camera.Show("01@" + DateTime.Today.Year + "@" + code);
                Phone.Device.Settle();
                Assert.Contains(answer, TopPopup());
                ClosePopup();
            }
        }
    }
}
