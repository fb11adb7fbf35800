/*
 * Checks that a Spanish language setting stored before the app starts gives the shell menu Spanish
 * titles.
 */
namespace Bellario.Tests
{
    public class StartTests : PhoneTest
    {
        [Fact]
        public void StoredSpanishBuildsTheMenuInSpanish()
        {
            // Start saves this setting before starting the app, so the shell is built with it.
            Start("Android", ("curlang", "esp"));

            Assert.Equal("Inicio", Find<Xamarin.Forms.ShellContent>(Phone.Device.Shell, "homepage").Title);
            Assert.Equal("Mis actividades", Find<Xamarin.Forms.ShellContent>(Phone.Device.Shell, "anulaciones").Title);
            Assert.Contains("Inicio", Phone.Device.Menu());
        }
    }
}
