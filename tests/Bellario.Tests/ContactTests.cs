/*
 * Drives the contact, consent and legal pages through a simulated phone and checks both what the
 * screen shows and what the fake server recorded. Each test calls Start, sometimes after UseData
 * has changed the server's seed. It then opens a route, types, toggles or taps, and asserts on the
 * top popup. Member reads FasServer.Last's data, so assertions made through it check what the app
 * actually sent rather than what the page displays. Refusals are provoked by storing a remembered
 * login for user id 999999, which no seeded member has.
 */
using System.Linq;
using System.Threading.Tasks;
using Bellario.Clases;
using Xamarin.Forms;

namespace Bellario.Tests
{
    public class ContactTests : PhoneTest
    {
        /// <summary>
        /// Single throws unless exactly one member has the id, so a missing or duplicated id fails
        /// here rather than at a later assertion.
        /// </summary>
        static FasServer.Member Member(string id) => FasServer.FasServer.Last.D.MEMBERS.Single(m => m.PERSON_ID == id);

        /// <summary>
        /// Sets IsToggled inside Phone.Device.Run, as these tests do for any view property, then
        /// calls Settle before the caller moves on.
        /// </summary>
        static void Toggle(Switch toggle, bool on)
        {
            Phone.Device.Run(() => toggle.IsToggled = on);
            Phone.Device.Settle();
        }

        [Fact]
        public void AMessageGoesToTheClubWithTheMembersClub()
        {
            Start();
            var page = OpenAsMember("escribenos");
            var editor = Find<Editor>(page, "txteditor");

            // The text has surrounding spaces and an inner newline. The server should receive it
            // trimmed, with the newline turned into a full stop, so "  Great pool\nThanks  "
            // becomes "Great pool.Thanks". The editor itself keeps the raw text, as the last
            // assertion checks.
            Type(editor, "  Great pool\nThanks  ");
            Tap(Find<Button>(page, "btnEnviar"));

            Assert.Contains("Thank you: your message has been sent to the club", TopPopup());
            // Only the tail is fixed, because the stored message carries text before the " [01] "
            // marker.
            Assert.EndsWith(" [01] Great pool.Thanks", Member("100234").MESSAGES.Single());
            Assert.Equal("  Great pool\nThanks  ", Phone.Device.Run(() => editor.Text));
        }

        [Fact]
        public void ABlankMessageSendsNothingAndAServerRefusalShowsAnError()
        {
            // A remembered login for an unknown id lets the page open without a login popup, while
            // every send is refused by the server.
            Start("Android", ("savelogin", "s"), ("userid", "999999"));
            var page = Phone.Device.Open("escribenos");
            Phone.Device.Settle();
            Assert.Empty(Phone.Device.Popups);

            // Whitespace and a newline count as blank. Had anything been sent, the unknown id
            // would have raised the error popup, as it does below.
            Type(Find<Editor>(page, "txteditor"), " \n ");
            Tap(Find<Button>(page, "btnEnviar"));
            Assert.Empty(Phone.Device.Popups);

            Type(Find<Editor>(page, "txteditor"), "Hello");
            Tap(Find<Button>(page, "btnEnviar"));
            Assert.IsType<Bellario.Messages.ErrorPage>(Phone.Device.Popups.Single());
            Assert.Contains("(9010) Unknown member 999999", TopPopup());
            // The refused send leaves no message on any member.
            Assert.All(FasServer.FasServer.Last.D.MEMBERS, m => Assert.Empty(m.MESSAGES));
        }

        [Fact]
        public async Task ConsentsStartFromTheStoredValuesAndTheServerKeepsWhatIsSaved()
        {
            // Only the novetats and alerts values are stored as T, so only the first and fourth
            // switches start on.
            Start("Android", ("novetats", "T"), ("alerts", "T"));
            OpenAsMember("carnet");
            var page = Phone.Device.Open("configuracions");
            Phone.Device.Settle();
            Assert.Equal(new[] { true, false, false, true, false }, Phone.Device.Run(() =>
                new[] { "swNovedades", "swInfo", "swComercial", "swAlerts", "swAlertsReserva" }.Select(n => page.FindByName<Switch>(n).IsToggled).ToArray()));

            // After these four toggles the expected values are F, F, T, F, T. News and alerts are
            // off, commercial and the reservation switch are on, and class info stays at its
            // initial off.
            Toggle(Find<Switch>(page, "swNovedades"), false);
            Toggle(Find<Switch>(page, "swComercial"), true);
            Toggle(Find<Switch>(page, "swAlerts"), false);
            Toggle(Find<Switch>(page, "swAlertsReserva"), true);
            Tap(Find<Button>(page, "btnSave"));

            Assert.Contains("Your preferences have been saved", TopPopup());
            var consents = Member("100234").CONSENTS;
            Assert.Equal("F", consents["pCONSENT_NEWS"]);
            Assert.Equal("F", consents["pCONSENT_CLASS_INFO"]);
            Assert.Equal("T", consents["pCONSENT_COMMERCIAL_INFO"]);
            Assert.Equal("F", consents["pCONSENT_ALERT"]);
            Assert.Equal("T", consents["pRESERVATION_SLIDER"]);
            // The push token sent is the deviceID value kept in secure storage.
            Assert.Equal(await Xamarin.Essentials.SecureStorage.GetAsync("deviceID"), consents["pCUSTOMER_PUSH_TOKEN"]);
            Assert.StartsWith("push-", consents["pCUSTOMER_PUSH_TOKEN"]);
            // The same consent dictionary is also filed under the key returned by
            // Utils.GetMACWiffi.
            Assert.Equal(consents, FasServer.FasServer.Last.DeviceConsents[Utils.GetMACWiffi()]);
            // Config takes the saved values in the switches' order.
            Assert.Equal(new[] { "F", "F", "T", "F", "T" }, new[] { Config.Novetats, Config.InformacioClases, Config.Comercial, Config.Alertas, Config.AlertasReserva });
        }

        [Fact]
        public void ARefusedSaveKeepsTheStoredConsents()
        {
            // Combines the unknown id with a stored T for novetats, so the refusal can be seen to
            // leave that value alone.
            Start("Android", ("savelogin", "s"), ("userid", "999999"), ("novetats", "T"));
            var page = Phone.Device.Open("configuracions");
            Phone.Device.Settle();

            Toggle(Find<Switch>(page, "swNovedades"), false);
            Tap(Find<Button>(page, "btnSave"));

            Assert.IsType<Bellario.Messages.ErrorPage>(Phone.Device.Popups.Single());
            Assert.Contains("(9010) Unknown member 999999", TopPopup());
            // The switch was turned off, but the refused save keeps the stored T.
            Assert.Equal("T", Config.Novetats);
            // No device consent entry reaches the server either.
            Assert.Empty(FasServer.FasServer.Last.DeviceConsents);
        }

        [Fact]
        public void TheLegalButtonsOpenThePolicyAddressesTheServerGave()
        {
            Start();
            var page = Phone.Device.Open("legal");
            Phone.Device.Settle();

            // The buttons are tapped in a fixed order, and the expected list follows the same
            // order: purchasing, cookies, then privacy.
            foreach (var button in new[] { "btnPolCompras", "btnCookies", "btnProtecDatos" })
                Tap(Find<Button>(page, button));

            Assert.Equal(new[] { "https://www.sportspark.example/legal/purchasing", "https://www.sportspark.example/legal/cookies",
                "https://www.sportspark.example/legal/privacy" }, Xamarin.Essentials.Browser.Opened);
        }

        [Fact]
        public void WithoutPolicyAddressesTheLegalButtonsOpenNothing()
        {
            // Removing LINKS before Start means the app never receives the policy addresses.
            UseData(d => d.Remove("LINKS"));
            Start();
            var page = Phone.Device.Open("legal");
            Phone.Device.Settle();

            foreach (var button in new[] { "btnPolCompras", "btnCookies", "btnProtecDatos" })
                Tap(Find<Button>(page, button));

            Assert.Empty(Xamarin.Essentials.Browser.Opened);
        }
    }
}
