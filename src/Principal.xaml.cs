/*
 * Builds the app's Shell: at construction it picks a language, falling back to "cat" when none is
 * stored, labels every shell item through Clases.Config.GetLang, swaps two page templates on iOS,
 * resets shared login and centre state held in Clases.Config, and loads icons from embedded base64
 * data. The named items (homepage, reservas, ShellNav and the rest) are fields generated from the
 * XAML by InitializeComponent, so that call has to come first. Five ShellNav events are wired to
 * handlers whose bodies are empty.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Bellario
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Principal : Shell
    {
        public Principal()
        {
            // Must run before any named item is touched; until it runs, homepage, reservas and the
            // other XAML fields are null and every assignment below would throw
            // NullReferenceException.
            InitializeComponent();

            string CurrentLang = Clases.Config.getcurrentlanguage();
            // Only an exactly empty string triggers the "cat" fallback; any other returned value
            // is passed on to SetLanguage as it is.
            if(CurrentLang == "")
            {
                CurrentLang = "cat";
            }
            // The titles below are read after this call, so they are looked up under whatever
            // language it selects.
            Clases.Config.SetLanguage(CurrentLang, false);

            // Each Title is a plain string set once here, so the labels do not follow a later
            // language change unless they are assigned again.
            homepage.Title = Clases.Config.GetLang("inicio");
            reservas.Title = Clases.Config.GetLang("reservaacti");
            anulaciones.Title = Clases.Config.GetLang("misreservas");
            recibos.Title = Clases.Config.GetLang("misrecibos");
            escribenos.Title = Clases.Config.GetLang("escribenos");
            nfc.Title = Clases.Config.GetLang("accesonfc");
            qr.Title = Clases.Config.GetLang("accesoqr");
            club.Title = Clases.Config.GetLang("tuclub");
            misdatos.Title = Clases.Config.GetLang("tusdatos");
            carnet.Title = Clases.Config.GetLang("carnet");
            configuracions.Title = Clases.Config.GetLang("config");
            legal.Title = Clases.Config.GetLang("legal");
            sortir.Title = Clases.Config.GetLang("sortir");
            credenciales.Title = Clases.Config.GetLang("credencials");
            covid.Title = Clases.Config.GetLang("covid");
            qrcheckin.Title = Clases.Config.GetLang("checkinactivitats");
            docsuser.Title = Clases.Config.GetLang("docsuser");
            qrgen.Title = Clases.Config.GetLang("genqr");
            clubsvalrinex.Title = Clases.Config.GetLang("clubs");
            zentevik.Title = Clases.Config.GetLang("zentevik");
            espais.Title = Clases.Config.GetLang("espacios");

            // On iOS the reservas and anulaciones items get the ReservasIOS and AnulacionesIOS
            // page types, while every other platform keeps the ContentTemplate declared in the
            // XAML.
            if(Device.RuntimePlatform == Device.iOS)
            {
                reservas.ContentTemplate = new DataTemplate(typeof(Bellario.views.ReservasIOS));
                anulaciones.ContentTemplate = new DataTemplate(typeof(Bellario.views.AnulacionesIOS));
            }

            // Shared static state is reset on every construction of the shell: UserLogged starts
            // false and Centres and CentresInfo are emptied, and the SaveLogin check below is the
            // only path in this constructor that sets UserLogged back to true.
            Clases.Config.UserLogged = false;
            Clases.Config.Centres = "";
            Clases.Config.CentresInfo = "";

            CarregarImatges();

            // The handlers are attached once the shell is set up, and nothing here detaches them,
            // so they stay subscribed as long as ShellNav exists.
            ShellNav.Appearing += ShellNav_Appearing;
            ShellNav.Navigating += ShellNav_Navigating;
            ShellNav.SizeChanged += ShellNav_SizeChanged;
            ShellNav.Unfocused += ShellNav_Unfocused;
            ShellNav.Navigated += ShellNav_Navigated;
            
            // With SaveLogin true the user is marked as logged in with no further check in this
            // constructor; otherwise UserLogged keeps the false set above.
            if (Clases.Config.SaveLogin == true)
            {
                Clases.Config.UserLogged = true;
            }
        }
        /// <summary>
        /// Each FromStream factory decodes its base64 string and wraps the bytes in a new
        /// MemoryStream every time Xamarin asks for the image. Decoding is therefore deferred past
        /// the constructor, and a malformed string raises FormatException only when that icon is
        /// loaded.
        /// </summary>
        private void CarregarImatges()
        {
            legal.Icon = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(Bellario.Clases.Base64Images.imgTextosLegals)));
            reservas.Icon = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(Bellario.Clases.Base64Images.imgReservas)));
            configuracions.Icon = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(Bellario.Clases.Base64Images.imgConfigura)));
            carnet.Icon = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(Bellario.Clases.Base64Images.imgCarnet)));
            sortir.Icon = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(Bellario.Clases.Base64Images.imgSortir)));
            homepage.Icon = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(Bellario.Clases.Base64Images.imgHomePage)));
            anulaciones.Icon = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(Bellario.Clases.Base64Images.imgAnulaciones)));
            escribenos.Icon = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(Bellario.Clases.Base64Images.imgEscribenos)));
            recibos.Icon = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(Bellario.Clases.Base64Images.imgRecibos)));
            qr.Icon = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(Bellario.Clases.Base64Images.imgQR)));
            // qrcheckin reuses the imgQR data, so it shows the same picture as qr.
            qrcheckin.Icon = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(Bellario.Clases.Base64Images.imgQR)));
            nfc.Icon = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(Bellario.Clases.Base64Images.imgNFC)));
            club.Icon = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(Bellario.Clases.Base64Images.imgClub)));
            misdatos.Icon = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(Bellario.Clases.Base64Images.imgMisDatos)));
            credenciales.Icon = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(Bellario.Clases.Base64Images.imgCredenciales)));
            covid.Icon = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(Bellario.Clases.Base64Images.imgCovid)));
            docsuser.Icon = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(Bellario.Clases.Base64Images.imgDocuments)));
            qrgen.Icon = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(Bellario.Clases.Base64Images.imgQRGenerator)));

            // FlyoutIcon gets its own ImageSource for each item instead of sharing the Icon
            // instance, so each image is decoded separately for the icon and the flyout entry.
            legal.FlyoutIcon = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(Bellario.Clases.Base64Images.imgTextosLegals)));
            reservas.FlyoutIcon = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(Bellario.Clases.Base64Images.imgReservas)));
            configuracions.FlyoutIcon = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(Bellario.Clases.Base64Images.imgConfigura)));
            carnet.FlyoutIcon = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(Bellario.Clases.Base64Images.imgCarnet)));
            sortir.FlyoutIcon = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(Bellario.Clases.Base64Images.imgSortir)));
            homepage.FlyoutIcon = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(Bellario.Clases.Base64Images.imgHomePage)));
            anulaciones.FlyoutIcon = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(Bellario.Clases.Base64Images.imgAnulaciones)));
            escribenos.FlyoutIcon = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(Bellario.Clases.Base64Images.imgEscribenos)));
            recibos.FlyoutIcon = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(Bellario.Clases.Base64Images.imgRecibos)));
            qr.FlyoutIcon = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(Bellario.Clases.Base64Images.imgQR)));
            qrcheckin.FlyoutIcon = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(Bellario.Clases.Base64Images.imgQR)));
            nfc.FlyoutIcon = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(Bellario.Clases.Base64Images.imgNFC)));
            club.FlyoutIcon = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(Bellario.Clases.Base64Images.imgClub)));
            misdatos.FlyoutIcon = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(Bellario.Clases.Base64Images.imgMisDatos)));
            credenciales.FlyoutIcon = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(Bellario.Clases.Base64Images.imgCredenciales)));
            covid.FlyoutIcon = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(Bellario.Clases.Base64Images.imgCovid)));
            docsuser.FlyoutIcon = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(Bellario.Clases.Base64Images.imgDocuments)));
            qrgen.FlyoutIcon = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(Bellario.Clases.Base64Images.imgQRGenerator)));
        }
        /// <summary>
        /// Each of these handlers is attached to ShellNav in the constructor and has an empty body;
        /// code added to one runs on every matching ShellNav event.
        /// </summary>
        void ShellNav_Navigated(object sender, ShellNavigatedEventArgs e)
        {
        }
        void ShellNav_Unfocused(object sender, FocusEventArgs e)
        {
        }
        void ShellNav_SizeChanged(object sender, EventArgs e)
        {
        }
        void ShellNav_Appearing(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Navigating fires before a route change completes, and ShellNavigatingEventArgs offers
        /// Cancel() to stop it; this handler does not call it, so every navigation goes ahead.
        /// </summary>
        void ShellNav_Navigating(object sender, ShellNavigatingEventArgs e)
        {
        }
    }
}
