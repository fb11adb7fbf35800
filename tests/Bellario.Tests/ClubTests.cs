/*
 * Tests the club information pages and the court timetable on the simulated phone. The member's
 * own club, the brand's club list and the maker's page are checked through their screen text, the
 * map WebView's HTML, and the addresses that Browser.Opened records when their links are tapped.
 * Settings flags seeded with UseData decide which pages the menu offers and whether maps show. The
 * court tests pick an activity and search, then read the timetable as one Grid per room. Each row
 * holds an hour label and one cell per quarter: a BoxView where the slot is taken and a CheckBox
 * where it is free.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Bellario.Tests
{
    public class ClubTests : PhoneTest
    {
        /// <summary>
        /// The WebView source is cast to HtmlWebViewSource, so this throws if the page loaded the
        /// map another way.
        /// </summary>
        static string MapHtml(Page page) => Phone.Device.Run(() => ((HtmlWebViewSource)Find<WebView>(page, "webView").Source).Html);

        static bool Shows(Page page, string name) => Phone.Device.Run(() => Find<VisualElement>(page, name).IsVisible);

        /// <summary>
        /// Taps the web, mail and phone links and then Navegar, in the order the asserts expect in
        /// Browser.Opened.
        /// </summary>
        static void TapLinks(Page page)
        {
            TapView(Find<Label>(page, "lblweb"));
            TapView(Find<Label>(page, "lblmail"));
            TapView(Find<Label>(page, "lblphone"));
            Tap(Find<Button>(page, "btnNavegar"));
        }

        /// <summary>The timetable's room grids, each with its title row, its interval row and one row an hour.</summary>
        static List<Grid> Rooms(Page page) => Phone.Device.Run(() => Find<Grid>(page, "grdHorarios").Children.OfType<Grid>().ToList());

        [Fact]
        public void YourClubShowsTheMembersClubAndOpensItsLinks()
        {
            Start();
            var page = OpenAsMember("club", "jordi", "jordi1234");

            var screen = Screen(page);
            Assert.Contains("Club Nord\nhttps://www.sportspark.example/nord\nnord@sportspark.example\n930000002\nAv. del Nord 25\n08201 Sabadell\n[Navegar]", screen);
            Assert.Contains("<iframe src='https://maps.example/embed?q=Club+Nord+Sabadell' width='400' height='400'", MapHtml(page));

            TapLinks(page);
            Assert.Equal(new[] { "https://www.sportspark.example/nord", "mailto:nord@sportspark.example", "tel:930000002",
                "https://maps.example/?q=Club+Nord+Sabadell" }, Browser.Opened);
            Assert.Empty(Phone.Device.Popups);

            // A refused club list keeps the clubs stored.
            var clubs = Clases.Config.Centres;
            // Clearing the server's group tokens makes the next club list request fail with 9001,
            // and the clubs read before must stay in Config.Centres.
            FasServer.FasServer.Last.D.GROUP_TOKENS.Clear();
            Assert.False(Phone.Device.Run(() => cWSValnoria.ActiveClubsGet()));
            Assert.Equal("(9001) Invalid group token", cWSValnoria.wsReturnedMessage);
            Assert.Equal(clubs, Clases.Config.Centres);
        }

        [Fact]
        public void YourClubWithoutMapShowsNoMapNorNavegar()
        {
            UseData(d => d["CLUBS"][0]["GEOLOCALISATION"] = "");
            Start();
            var page = OpenAsMember("club");

            Assert.Contains("Club Centre\nhttps://www.sportspark.example/centre", Screen(page));
            // An empty GEOLOCALISATION hides both the map and the Navegar button.
            Assert.False(Shows(page, "webView"));
            Assert.False(Shows(page, "btnNavegar"));
        }

        [Fact]
        public void YourClubStaysBlankWhenTheClubIsNotListed()
        {
            UseData(d => d["MEMBERS"][0]["CLUB_CODE"] = "09");
            Start();
            var page = OpenAsMember("club");

            // A member whose club code is missing from the club list sees only the title and their
            // name, and no error popup.
            Assert.Equal("== El teu club | PARK-APP\nAnna Puig Serra\n", Screen(page));   // the member shows, no club details
            Assert.Empty(Phone.Device.Popups);
        }

        [Fact]
        public void BrandClubsShowThePickedClubAndOpenItsLinks()
        {
            Start();
            Assert.Contains("Clubs Valrinex", Phone.Device.Menu());
            var page = Phone.Device.Open("clubsvalrinex");
            Phone.Device.Settle();
            Assert.Empty(Phone.Device.Popups);
            Assert.Contains("Club\n:  (Club Centre, Club Nord, Club Mar)", Screen(page));
            // grdinfo stays hidden until a club is picked.
            Assert.False(Shows(page, "grdinfo"));

            Pick(Find<Picker>(page, "lstCentres"), 2);
            Assert.Contains("https://www.sportspark.example/mar\nmar@sportspark.example\n930000003\nPasseig Maritim 3\n08003 Barcelona\n[Navegar]", Screen(page));
            Assert.Contains("src='https://maps.example/embed?q=Club+Mar+Barcelona' width='400'", MapHtml(page));

            TapLinks(page);
            Assert.Equal(new[] { "https://www.sportspark.example/mar", "mailto:mar@sportspark.example", "tel:930000003",
                "https://maps.example/?q=Club+Mar+Barcelona" }, Browser.Opened);
        }

        [Fact]
        public void BrandClubWithoutMapHidesTheMapOfTheClubBefore()
        {
            UseData(d => d["CLUBS"][2]["GEOLOCALISATION"] = "");
            Start("iOS");
            var page = Phone.Device.Open("clubsvalrinex");
            Phone.Device.Settle();
            var picker = Find<Picker>(page, "lstCentres");

            Pick(picker, 0);
            Assert.True(Shows(page, "webView"));
            // iOS draws the map at 1000 by 1000, where the Android tests see 400 by 400.
            Assert.Contains("width='1000' height='1000'", MapHtml(page));

            Pick(picker, 2);
            Assert.Contains("Passeig Maritim 3", Screen(page));
            // Picking a club without a map must hide the map left over from the club picked
            // before.
            Assert.False(Shows(page, "webView"));
            Assert.False(Shows(page, "btnNavegar"));
        }

        [Fact]
        public void MakersLogoOpensTheMakersAddress()
        {
            UseData(d => d["SETTINGS"]["ZENTEVIK"] = true);
            Start();
            Assert.Contains("Zentevik", Phone.Device.Menu());
            var page = Phone.Device.Open("zentevik");
            Phone.Device.Settle();
            Assert.Empty(Phone.Device.Popups);

            TapView(Find<Image>(page, "logotipzentevik"));
            // With the ZENTEVIK flag on, the page appears in the menu and its logo opens the
            // maker's address.
            Assert.Equal(new[] { "https://www.appmaker.example/" }, Browser.Opened);
        }

        [Fact]
        public void BrandClubsMakerAndCourtsFollowTheirFlagsWithTitlesInTheAppLanguage()
        {
            UseData(d => { d["SETTINGS"]["BRAND_CLUBS"] = false; d["SETTINGS"]["ZENTEVIK"] = true; d["SETTINGS"]["COURT_BOOKING"] = true; });
            // curlang eng makes the menu titles English. The brand club entry is absent with
            // BRAND_CLUBS off, and the court entry shows as Book a track.
            Start("Android", ("curlang", "eng"));

            var menu = Phone.Device.Menu();
            Assert.DoesNotContain("Valrinex Clubs", menu);
            Assert.Contains("Zentevik", menu);
            Assert.Contains("Book a track", menu);
        }

        [Fact]
        public void CourtTimetableTicksSlotsAndReservarShowsThem()
        {
            UseData(d => d["SETTINGS"]["COURT_BOOKING"] = true);
            Start();
            var page = OpenAsMember("espais");
            Pick(Find<Picker>(page, "lstActivitades"), 1);
            Tap(Find<Button>(page, "btnShow"));

            var rooms = Rooms(page);
            Assert.Equal(2, rooms.Count);
            var sala1 = Rows(rooms[0]);
            var sala2 = Rows(rooms[1]);
            Assert.Equal(16, sala1.Count);                                  // the intervals row and 08:00 to 22:00
            // Row 1 is 08:00, so row 3 is 10:00. Column 0 holds the hour and columns 1 to 4 the
            // quarters 00, 15, 30 and 45.
            Assert.Equal("10:00", ((Label)sala1[3][0]).Text);
            Assert.IsType<BoxView>(sala1[3][4]);                            // 10:00 45 is taken
            Assert.IsType<BoxView>(sala2[1][1]);                            // 08:00 00 is taken

            Tick((CheckBox)sala1[1][2]);                                    // Sala 1 08:00 15
            Tick((CheckBox)sala2[2][1]);                                    // Sala 2 09:00 00
            // The timetable's only Button opens one popup per ticked slot, Sala 1's first, each
            // showing a code such as A2#S1#08:00#15.
            Tap(Phone.Device.Run(() => Find<Grid>(page, "grdHorarios").Children.OfType<Button>().Single()));

            Assert.Equal(2, Phone.Device.Popups.Count);
            Assert.Contains("A2#S1#08:00#15", Screen(Phone.Device.Popups[0]));
            Assert.Contains("A2#S2#09:00#00", Screen(Phone.Device.Popups[1]));
        }

        [Fact]
        public void CourtSearchNeedsAnActivityAndANewDateClearsTheTimetable()
        {
            UseData(d => d["SETTINGS"]["COURT_BOOKING"] = true);
            Start();
            var page = OpenAsMember("espais");
            var search = Find<Button>(page, "btnShow");

            Tap(search);
            // With no activity picked, the search builds no room grids.
            Assert.Empty(Rooms(page));

            Pick(Find<Picker>(page, "lstActivitades"), 0);
            Tap(search);
            Assert.Equal(2, Rooms(page).Count);

            Phone.Device.Run(() => Find<DatePicker>(page, "txtDate").Date = System.DateTime.Today.AddDays(1));
            // A new date clears the timetable without any popup.
            Assert.Empty(Rooms(page));
            Assert.Empty(Phone.Device.Popups);
        }
    }
}
