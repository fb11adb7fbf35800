/*
 * Checks the home page and the shell built from the server's settings response: menu entries,
 * banner, language picker, member name and forced updates. UseData edits the seed before Start, so
 * each test shapes what the settings call returns. Phone.Device.Quits counts app closures. A
 * language pick adds one to it as the shell is rebuilt, and a forced update adds one after the
 * store listing is launched. Title looks a menu item up in whichever shell is current, so it reads
 * the rebuilt shell's titles after a language change.
 */
using System.Linq;
using System.Text.Json.Nodes;
using Bellario.Clases;
using Xamarin.Forms;

namespace Bellario.Tests
{
    public class HomeTests : PhoneTest
    {
        static string Title(string name) => Find<ShellContent>(Phone.Device.Shell, name).Title;

        [Fact]
        public void HomeFollowsTheServersSettingsShowsItsBannerAndOpensTheLinks()
        {
            // Turning COVID on and CUSTOMER_CARD off should add the certificate entry to the menu
            // and remove the card entry.
            UseData(d => { d["SETTINGS"]["COVID"] = true; d["SETTINGS"]["CUSTOMER_CARD"] = false; });
            Start();
            var home = Phone.Device.Page;

            var menu = Phone.Device.Menu();
            Assert.Contains("Certificat COVID", menu);
            Assert.DoesNotContain("El meu carnet", menu);
            Assert.Empty(Phone.Device.Popups);
            Assert.Contains("Inici | PARK-APP", Screen(home));
            Assert.False(Phone.Device.Run(() => Find<Image>(home, "logotipzentevik").IsVisible));

            // The banner page's images with a srcset, but the one whose id is "nobanner", forced to https.
            var banner = Find<CarouselView>(home, "banner");
            var images = Phone.Device.Run(() => banner.ItemsSource.Cast<string>().ToList());
            Assert.True(Phone.Device.Run(() => banner.IsVisible));
            // Only the file names are compared: the path and ".png" are stripped, leaving 1, 2 and
            // 3.
            Assert.Equal(new[] { "1", "2", "3" }, images.Select(i => i.Split('/').Last().Replace(".png", "")));
            Assert.All(images, i => Assert.StartsWith("https://127.0.0.1:", i));

            // Back on Home, one timer moves the banner on by one image every 5 seconds.
            Phone.Device.Open("legal");
            // Leaving Home and coming back exercises the timer that the next lines measure.
            Phone.Device.Open("homepage");
            Phone.Device.Settle();
            // Position is reset so the wait starts from a known point. After 5.5 s one 5 s tick
            // gives position 1, whereas a second running timer would have moved it to 2.
            Phone.Device.Run(() => banner.Position = 0);
            System.Threading.Thread.Sleep(5500);
            Assert.Equal(1, Phone.Device.Run(() => banner.Position));

            TapView(Find<Image>(home, "logotip"));
            // The banner tap goes through a view built from the item template. It is the second
            // address opened and points at the fake server's banner route over http.
            TapView(Phone.Device.Run(() => (View)banner.ItemTemplate.CreateContent()));
            // Order matters here: the logo tap comes first and the banner tap second.
            Assert.Equal("https://www.sportspark.example/", Xamarin.Essentials.Browser.Opened[0]);
            Assert.Matches(@"^http://127\.0\.0\.1:\d+/fas/banner$", Xamarin.Essentials.Browser.Opened[1]);
        }

        [Fact]
        public void HomeShowsTheMembersNameAndClubOnlyOnceLoggedIn()
        {
            Start();
            Assert.DoesNotContain("Anna Puig Serra", Screen(Phone.Device.Page));

            OpenAsMember("carnet");
            var home = Phone.Device.Open("homepage");

            // Carriage returns are removed so the name and club match across a single newline.
            Assert.Contains("Anna Puig Serra\nClub Centre", Screen(home).Replace("\r", ""));
        }

        [Fact]
        public void SettingsErrorShowsTheServersMessageAndLeavesOnlyHomeAndExit()
        {
            // Replacing the group tokens makes the server refuse the settings call.
            UseData(d => d["GROUP_TOKENS"] = new JsonArray("ANOTHER_GROUP"));
            Start();

            Assert.IsType<Bellario.Messages.OkPage>(Phone.Device.Popups.Single());
            Assert.Contains("(9001) Invalid group token", TopPopup());
            // With the settings refused, only the home and exit entries remain and the banner
            // stays hidden.
            Assert.Equal(new[] { "Inici", "Sortir" }, Phone.Device.Menu());
            Assert.False(Phone.Device.Run(() => Find<CarouselView>(Phone.Device.Page, "banner").IsVisible));
            ClosePopup();
            Assert.Empty(Phone.Device.Popups);
            // Closing this OK popup does not quit the app, unlike the update error below.
            Assert.Equal(0, Phone.Device.Quits);
        }

        [Fact]
        public void PickingALanguageRebuildsTheMenuAndHomeInIt()
        {
            Start();
            // Each step holds the picker position counted from 1, the language code, the expected
            // homepage and anulaciones titles, and the language label. Pick counts from 0, so
            // position 2 is picked as index 1.
            var steps = new[] { (2, "esp", "Inicio", "Mis actividades", "Idioma"), (3, "eng", "Home", "My activities", "Language"),
                (5, "pol", "Początek", "Moje zajęcia", "Język") };
            for (int i = 0; i < steps.Length; i++)
            {
                var (index, code, home, annul, language) = steps[i];
                Pick(Find<Picker>(Phone.Device.Page, "lstIdioma"), index - 1);

                // Every pick closes the app once, so after step i the count is i + 1: 1, 2, then
                // 3.
                Assert.Equal(i + 1, Phone.Device.Quits);
                Assert.Equal(code, Settings.GetConfig("curlang"));
                Assert.Equal(home, Title("homepage"));
                Assert.Equal(annul, Title("anulaciones"));
                Assert.Contains(home, Phone.Device.Menu());
                var screen = Screen(Phone.Device.Page);
                Assert.Contains("== " + home + " | PARK-APP", screen);
                Assert.Contains(language, screen);
                // The rebuilt picker shows the chosen language as its selected item.
                Assert.Equal(code, Phone.Device.Run(() => ((Bellario.views.Idiomas)Find<Picker>(Phone.Device.Page, "lstIdioma").SelectedItem).Codi));
            }
        }

        [Fact]
        public void ALanguageChangeLogsTheMemberOutUnlessTheLoginIsRemembered()
        {
            Start();
            OpenAsMember("carnet");
            Phone.Device.Open("homepage");

            // Without a remembered login, changing the language ends the session and removes the
            // member's name from Home.
            Pick(Find<Picker>(Phone.Device.Page, "lstIdioma"), 1);
            Assert.False(Config.UserLogged);
            Assert.DoesNotContain("Anna Puig Serra", Screen(Phone.Device.Page));

            Phone.Device.Open("carnet");
            Phone.Device.Settle();
            // With remember set, the session survives the next language change.
            Login("anna", "anna1234", remember: true);
            Phone.Device.Open("homepage");
            Pick(Find<Picker>(Phone.Device.Page, "lstIdioma"), 2);
            Assert.True(Config.UserLogged);
            Assert.Contains("Anna Puig Serra", Screen(Phone.Device.Page));
        }

        [Fact]
        public void AnOutdatedAppMustUpdateFromTheStoreAndCloses()
        {
            // A minimum build far in the future makes the running build count as outdated.
            UseData(d => d["MIN_BUILD"] = "2099-01-01 00:00:00");
            Start("Android", ("savelogin", "s"));   // a remembered login does not pass the check

            Assert.IsType<Bellario.Messages.ErrorPage>(Phone.Device.Popups.Single());
            Assert.Contains("(5639)", TopPopup());
            Assert.Equal(new[] { "Inici", "Sortir" }, Phone.Device.Menu());
            // Nothing is launched while the error shows. The store listing opens only once the
            // error is closed.
            Assert.Empty(Xamarin.Essentials.Launcher.Launched);

            ClosePopup();

            Assert.Empty(Phone.Device.Popups);
            // On Android, closing the error launches the store listing and the app quits once.
            Assert.Equal(new[] { "https://play.google.com/store/apps/details?id=com.example.app&hl=es&gl=ES" }, Xamarin.Essentials.Launcher.Launched);
            Assert.Equal(1, Phone.Device.Quits);
        }

        [Fact]
        public void OnAnIPhoneBackOnTheUpdateMessageOpensTheAppStoreAndCloses()
        {
            UseData(d => d["MIN_BUILD"] = "2099-01-01 00:00:00");
            Start("iOS");

            // On iOS, the back button on the update message acts as closing it and opens the iOS
            // store listing instead.
            Phone.Device.Run(() => Phone.Device.Page.SendBackButtonPressed());
            Phone.Device.Settle();

            Assert.Empty(Phone.Device.Popups);
            Assert.Equal(new[] { "https://apps.apple.com/es/app/app-name/id0000000000" }, Xamarin.Essentials.Launcher.Launched);
            Assert.Equal(1, Phone.Device.Quits);
        }
    }
}
