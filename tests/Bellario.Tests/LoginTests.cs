using System.Linq;
using Bellario.Clases;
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
        }
    }
}
