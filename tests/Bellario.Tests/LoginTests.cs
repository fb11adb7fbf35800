/*
 * Covers logging in through the popup that member pages raise, remembering and forgetting the
 * login across new shells, key recovery, credential changes and the exit page. Start is called
 * again partway through several tests, and the assertions that follow show which stored values
 * carry over. After a first OpenAsMember the user stays registered, so a later login popup comes
 * prefilled and locked until it is unlocked. Errors appear as popups stacked over the login or
 * recovery popup, which remains underneath once they are closed.
 */
using System;
using System.Linq;
using Bellario.Clases;
using Bellario.views;
using Xamarin.Forms;

namespace Bellario.Tests
{
    public class LoginTests : PhoneTest
    {
        [Fact]
        public void MemberPageAsksForLoginAndLoadsAfterIt()
        {
            Start();
            var page = Phone.Device.Open("carnet");
            Phone.Device.Settle();
            Assert.IsType<Bellario.views.LoginPage>(Phone.Device.Popups.Single());

            Login("anna", "anna1234");

            Assert.Empty(Phone.Device.Popups);
            Assert.True(Config.UserLogged);
            Assert.Contains("100234", Screen(page));
            // The login goes to the APPLogin route, and no requested address contains the
            // password.
            Assert.Contains(Requests, r => r.StartsWith("/fas/Customer2023/APPLogin"));
            Assert.DoesNotContain(Requests, r => r.Contains("anna1234"));   // the password goes in the body, not the address
        }

        /// <summary>
        /// Single fails if no login popup, or more than one, is open.
        /// </summary>
        static LoginPage LoginPopup() => Phone.Device.Popups.OfType<LoginPage>().Single();

        static bool Visible(VisualElement view) => Phone.Device.Run(() => view.IsVisible);

        [Fact]
        public void EmptyFieldSendsNothingAndWrongPasswordKeepsThePopup()
        {
            Start();
            Phone.Device.Open("reservas");
            Phone.Device.Settle();
            var login = LoginPopup();

            Type(Find<Entry>(login, "txtphone"), "anna");
            // A password of only spaces counts as empty: the same popup stays alone, with no error
            // stacked on it.
            Type(Find<Entry>(login, "txtactivationcode"), "  ");
            Tap(Find<Button>(login, "btnValidar"));
            Assert.Same(login, Phone.Device.Popups.Single());

            Type(Find<Entry>(login, "txtactivationcode"), "anna9999");
            Tap(Find<Button>(login, "btnValidar"));
            // The error is stacked above the login popup, hence Last rather than Single.
            Assert.IsType<Bellario.Messages.ErrorPage>(Phone.Device.Popups.Last());
            Assert.Contains("(3599) Wrong user or password", TopPopup());
            ClosePopup();
            // Closing the error returns to the same login popup, and the user is still logged out.
            Assert.Same(login, Phone.Device.Popups.Single());
            Assert.False(Config.UserLogged);
        }

        [Fact]
        public void RememberKeepsTheLoginWhenANewShellIsBuilt()
        {
            Start();
            // The first login without remember registers the user, yet the next Start still asks
            // for a login.
            OpenAsMember("carnet");
            Start();
            Phone.Device.Open("carnet");
            Phone.Device.Settle();
            Assert.IsType<LoginPage>(Phone.Device.Popups.Single());
            Login("anna", "anna1234", remember: true);
            Assert.Empty(Phone.Device.Popups);

            // With remember set, a fresh Start opens carnet straight away, showing member 100234.
            Start();
            var page = Phone.Device.Open("carnet");
            Phone.Device.Settle();
            Assert.Empty(Phone.Device.Popups);
            Assert.Contains("100234", Screen(page));
        }

        [Fact]
        public void ClosingTheLoginPopupKeepsTheUsersLanguage()
        {
            // curlang is stored as esp, and closing the popup must keep the shell in that
            // language.
            Start("Android", ("curlang", "esp"));
            Phone.Device.Open("carnet");
            Phone.Device.Settle();

            ClosePopup();

            Assert.Empty(Phone.Device.Popups);
            Assert.Equal("esp", Config.getcurrentlanguage());
            Assert.Equal("Inicio", Find<ShellContent>(Phone.Device.Shell, "homepage").Title);
        }

        [Fact]
        public void UnlockForgetsTheRegistrationToSignInAsSomeoneElse()
        {
            Start();
            OpenAsMember("carnet");
            Start();
            Phone.Device.Open("carnet");
            Phone.Device.Settle();
            var login = LoginPopup();
            var user = Find<Entry>(login, "txtphone");
            // After the earlier login, the user field holds the registered user and is read-only.
            Assert.True(Phone.Device.Run(() => user.IsReadOnly && user.Text == "anna"));

            // Unlocking empties APPRegistered and UserId and frees both fields, so a different
            // member can sign in. Here that is member 100567.
            Tap(Find<Button>(login, "btnUnlock"));

            Assert.False(Phone.Device.Run(() => user.IsReadOnly || Find<Entry>(login, "txtactivationcode").IsReadOnly));
            Assert.Equal("", Config.APPRegistered);
            Assert.Equal("", Config.UserId);
            Login("jordi", "jordi1234");
            Assert.Empty(Phone.Device.Popups);
            Assert.Contains("100567", Screen(Phone.Device.Page));
        }

        [Fact]
        public void RecoverKeysSendsTheCredentialsOfTheMatchingMember()
        {
            Start();
            Phone.Device.Open("carnet");
            Phone.Device.Settle();
            TapView(Find<Label>(LoginPopup(), "lblrecover"));
            var recover = Assert.IsType<RecoverKeys>(Phone.Device.Popups.Last());

            // The first tap lacks the third field, so the form stays on top with no error over it.
            Type(Find<Entry>(recover, "txtphone"), "anna.puig@mail.example");
            Phone.Device.Run(() => Find<DatePicker>(recover, "txtDate").Date = new DateTime(1985, 3, 5));
            Tap(Find<Button>(recover, "btnValidar"));
            Assert.Same(recover, Phone.Device.Popups.Last());

            // A document number that does not match the email and birth date is refused, and the
            // form stays open behind the error.
            Type(Find<Entry>(recover, "txtactivationcode"), "87654321X");
            Tap(Find<Button>(recover, "btnValidar"));
            Assert.Contains("(9090) No member matches these data", TopPopup());
            ClosePopup();
            Assert.Same(recover, Phone.Device.Popups.Last());

            Type(Find<Entry>(recover, "txtactivationcode"), "12345678Z");
            // Success shows an OK popup and closes the recovery form. Once the OK is closed, only
            // the login popup remains.
            Tap(Find<Button>(recover, "btnValidar"));
            Assert.IsType<Bellario.Messages.OkPage>(Phone.Device.Popups.Last());
            Assert.Contains("(0) Your user and password have been sent to anna.puig@mail.example", TopPopup());
            Assert.DoesNotContain(recover, Phone.Device.Popups);
            ClosePopup();
            Assert.IsType<LoginPage>(Phone.Device.Popups.Single());
        }

        [Fact]
        public void ChangedPasswordIsWhatTheNextLoginUses()
        {
            // With curlang set to eng, the page text is English.
            Start("Android", ("curlang", "eng"));
            var page = OpenAsMember("credenciales");
            Assert.Contains("new identifier", Screen(page));
            Type(Find<Entry>(page, "txtcuruser"), "anna");
            // Leaving the current-user field copies its value into txtnewuserconfirm, so a
            // password-only change still has matching user fields.
            Leave(Find<Entry>(page, "txtcuruser"));
            Assert.Equal("anna", Phone.Device.Run(() => Find<Entry>(page, "txtnewuserconfirm").Text));
            Type(Find<Entry>(page, "txtcuruserpas"), "anna1234");
            Type(Find<Entry>(page, "txtnewuserpas"), "nova5678");
            Type(Find<Entry>(page, "txtnewuserpasconfirm"), "nova5678");

            Tap(Find<Button>(page, "btnEnviar"));
            Assert.Contains("(0) Your credentials have been changed", TopPopup());
            ClosePopup();
            // A new identifier alone keeps the stored password.
            Type(Find<Entry>(page, "txtcuruser"), "anna");
            Type(Find<Entry>(page, "txtcuruserpas"), "nova5678");
            Type(Find<Entry>(page, "txtnewuser"), "anna2");
            Type(Find<Entry>(page, "txtnewuserconfirm"), "anna2");
            Tap(Find<Button>(page, "btnEnviar"));
            Assert.Contains("(0) Your credentials have been changed", TopPopup());
            ClosePopup();

            Start();
            Phone.Device.Open("carnet");
            Phone.Device.Settle();
            // The prefilled fields now carry the changed identifier and the changed password, so a
            // single tap logs in with an OK popup.
            Tap(Find<Button>(LoginPopup(), "btnValidar"));
            Assert.IsType<Bellario.Messages.OkPage>(Phone.Device.Popups.Single());
            Assert.True(Config.UserLogged);
            Assert.Equal("anna2", Config.USERAPP);
        }

        [Fact]
        public void SendShowsOnlyWhenFieldsAgreeAndWrongPasswordIsRefused()
        {
            Start();
            var page = OpenAsMember("credenciales");
            var send = Find<Button>(page, "btnEnviar");
            Type(Find<Entry>(page, "txtcuruser"), "anna");
            // The current password is wrong, yet Send depends only on the new fields agreeing. The
            // two new passwords must match, and once a new user is typed its confirmation must
            // match as well.
            Type(Find<Entry>(page, "txtcuruserpas"), "anna9999");
            Assert.False(Visible(send));
            Type(Find<Entry>(page, "txtnewuserpas"), "nova5678");
            Type(Find<Entry>(page, "txtnewuserpasconfirm"), "nova567");
            Assert.False(Visible(send));
            Type(Find<Entry>(page, "txtnewuserpasconfirm"), "nova5678");
            Assert.True(Visible(send));
            Type(Find<Entry>(page, "txtnewuser"), "anna2");
            Assert.False(Visible(send));
            Type(Find<Entry>(page, "txtnewuserconfirm"), "anna2");
            Assert.True(Visible(send));

            Tap(send);

            Assert.IsType<Bellario.Messages.ErrorPage>(Phone.Device.Popups.Last());
            Assert.Contains("(9080) The current user or password is wrong", TopPopup());
            // The refused change leaves the stored password as it was.
            Assert.Equal("anna1234", Config.USERAPPKEY);
        }

        [Fact]
        public void ExitForgetsTheSavedLoginWhenTickedAndQuits()
        {
            Start();
            var exit = Phone.Device.Open("sortir");
            // Without a saved login, the box for forgetting it is hidden.
            Assert.False(Visible(Find<CheckBox>(exit, "chkSaveLogin")));
            Tap(Find<Button>(exit, "btnSortir"));
            Assert.Equal(1, Phone.Device.Quits);

            Start();
            Phone.Device.Open("carnet");
            Phone.Device.Settle();
            Login("anna", "anna1234", remember: true);
            exit = Phone.Device.Open("sortir");
            // Ticking the box clears SaveLogin before quitting, so the next Start begins logged
            // out.
            Tick(Find<CheckBox>(exit, "chkSaveLogin"));
            Tap(Find<Button>(exit, "btnSortir"));

            Assert.Equal(1, Phone.Device.Quits);
            Assert.False(Config.SaveLogin);
            Start();
            Assert.False(Config.UserLogged);
        }
    }
}
